<%@ Page Language="C#" %>
<html><body><div class="news">Local page item one</div><p>left out by the filter</p><div class="news">Local page item two</div></body></html>
