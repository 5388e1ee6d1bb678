<?php
// eXtplorer settings: ~/Component/WebFileManager.aspx points the start folder below at the site being edited.
$GLOBALS["home_dir"]=''
?>
