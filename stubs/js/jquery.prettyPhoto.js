/* Stand-in for prettyPhoto (jquery.prettyPhoto.js), the jQuery lightbox plug-in that no package
 * registry serves. host/frontend.sh copies it to
 * ~/TypeLibrary/JSLibrary/JQuery/plugin/prettyPhoto/js/jquery.prettyPhoto.js (EditorPage.cs names a
 * lower-case "plugin" folder). EditorPage.cs only links the file and no page script calls the
 * plug-in, so it defines nothing. */
