<%@ Control Language="C#" ClassName="MvcPortlet" %>
<%@ Import Namespace="PelsaTia" %>
<script runat="server">
    // The portlet type of the sample data with MVC code properties: EditPortletAttributes saves
    // ActionView, ControllerCode and ModelCode, in the order of their names, into the preview site's
    // Views/<ControllerName>/<ActionName>.cshtml, Controllers/ and Models/ and compiles the code into bin.
    [PortletEditable("Basic", "false")]
    public string Name { get; set; }

    [PortletEditable("Basic", "false")]
    public string Instance { get; set; }

    [PortletEditable("Basic", "false")]
    public string Type { get; set; }

    [PortletEditable("Basic", "true")]
    public string Category { get; set; }

    [PortletEditable("Basic", "true")]
    public string Title { get; set; }

    [PortletEditable("Content", "true")]
    public string ControllerName { get; set; }

    [PortletEditable("Content", "true")]
    public string ActionName { get; set; }

    [PortletEditable("Content", "true"), PortletControlType("dropdownlist", "true|false")]
    public string SaveToFile { get; set; }

    [PortletEditable("Content", "true"), PortletControlType("savecontroller", "cs")]
    public string ControllerCode { get; set; }

    [PortletEditable("Content", "true"), PortletControlType("savemodel", "cs")]
    public string ModelCode { get; set; }

    [PortletEditable("Content", "true"), PortletControlType("saveview", "cshtml")]
    public string ActionView { get; set; }
</script>
