#!/bin/bash
# Installs the front-end libraries from the npm registry into .tools/npm (package.json and
# package-lock.json there say which) and copies the files the code and markup name to their paths
# under web/TypeLibrary/, together with the small stand-ins from stubs/js and stubs/css for the
# libraries that npm lacks. Nothing it writes under web/TypeLibrary/ is committed.
# Returns at once when the files are in place and neither the lock file, the stand-ins nor this
# script changed since the last run.
set -e
cd "$(dirname "$0")/.."
NPM=.tools/npm
MOD=$NPM/node_modules
LIB=web/TypeLibrary
JQ=$LIB/JSLibrary/JQuery
ED=$LIB/Editor
STAMP=$LIB/JSLibrary/.frontend-stamp

sum=$(cat "$NPM/package-lock.json" host/frontend.sh stubs/js/* stubs/css/* | md5sum | cut -d' ' -f1)
if [ -f "$STAMP" ] && [ "$(cat "$STAMP")" = "$sum" ] && [ -f "$ED/CodeMirror/lib/codemirror.js" ]; then
    exit 0
fi

if ! command -v npm >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq nodejs npm >/dev/null
fi
(cd "$NPM" && npm ci --no-audit --no-fund --loglevel=error)

# jQuery, jQuery UI (with its base theme, which MainScript.js links) and the splitter plug-in
mkdir -p "$JQ/js" "$JQ/css" "$JQ/Plugin/splitter"
cp "$MOD/jquery/dist/jquery.min.js" "$JQ/js/new-jquery.min.js"
cp "$MOD/jquery-ui/dist/jquery-ui.min.js" "$JQ/js/new-jquery-ui.custom.min.js"
rm -rf "$JQ/css/base" && cp -r "$MOD/jquery-ui/dist/themes/base" "$JQ/css/base"
cat "$MOD/jquery.splitter/js/jquery.splitter.js" stubs/js/splitter.js > "$JQ/Plugin/splitter/splitter.js"
cp "$MOD/jquery.splitter/css/jquery.splitter.css" "$JQ/Plugin/splitter/jquery.splitter.css"

# Editors
rm -rf "$ED/TinyMCE" "$ED/CKEditor" "$ED/CodeMirror"
mkdir -p "$ED/TinyMCE" "$ED/CKEditor" "$ED/CodeMirror"
cp -r "$MOD/tinymce/." "$ED/TinyMCE/"
cp -r "$MOD/ckeditor4/." "$ED/CKEditor/"
rm -rf "$ED/CKEditor/samples"
# CKEditor 4 asks its CDN for the latest version on start; nothing here may leave the machine.
cat > "$ED/CKEditor/config.js" <<'EOF'
CKEDITOR.editorConfig = function (config) {
    config.versionCheck = false;
};
EOF
cp -r "$MOD/codemirror/lib" "$MOD/codemirror/mode" "$MOD/codemirror/addon" "$MOD/codemirror/theme" "$ED/CodeMirror/"
# CodeMirror 5 keeps PL/SQL in its sql mode (text/x-plsql); CodeMirrorEditor asks for mode/plsql/plsql.js.
mkdir -p "$ED/CodeMirror/mode/plsql"
cp "$ED/CodeMirror/mode/sql/sql.js" "$ED/CodeMirror/mode/plsql/plsql.js"

# Stand-ins for what npm lacks
mkdir -p "$ED/EditArea" "$JQ/Plugin/jpicker/css" "$JQ/Plugin/calendars" "$JQ/Plugin/flexigrid/css" "$JQ/plugin/prettyPhoto/js"
cp stubs/js/edit_area_full.js "$ED/EditArea/edit_area_full.js"
cp stubs/js/jpicker.min.js "$JQ/Plugin/jpicker/jpicker.min.js"
cp stubs/css/jPicker.css "$JQ/Plugin/jpicker/css/jPicker.css"
cp stubs/js/jquery.calendars.picker.js "$JQ/Plugin/calendars/jquery.calendars.picker.js"
cp stubs/css/jquery.calendars.picker.css "$JQ/Plugin/calendars/jquery.calendars.picker.css"
cp stubs/js/flexigrid.js "$JQ/Plugin/flexigrid/flexigrid.js"
cp stubs/css/flexigrid.css "$JQ/Plugin/flexigrid/css/flexigrid.css"
# EditorPage.cs names this one with a lower-case "plugin" folder.
cp stubs/js/jquery.prettyPhoto.js "$JQ/plugin/prettyPhoto/js/jquery.prettyPhoto.js"

echo "$sum" > "$STAMP"
