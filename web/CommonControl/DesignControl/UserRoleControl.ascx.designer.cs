public partial class CommonControl_DesignControl_UserRoleControl {
    
    /// <summary>
    /// UserRoleList control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.CheckBoxList UserRoleList;
}
