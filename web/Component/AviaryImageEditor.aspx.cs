/*
 * Page code-behind with an empty load handler, so it adds no server-side behavior.
 */
#region Using Directives

using System;
using System.Web.UI;

#endregion

public partial class Component_AviaryImageEditor : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
	}
}
