/*
 * Attribute classes that attach string metadata to portlet properties. They carry an editable flag
 * with a category, a dependency, an edit control kind with its setting, help text, a
 * multi-dependency flag and a content type. They hold values only and check nothing. None declares
 * AttributeUsage, so each can go on any target, at most once per target.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PelsaTia
{
    public class PortletEditableAttribute : Attribute
    {
        string editable = "";
        string category = "";
        /// <summary>
        /// Category comes first, then the flag, as in [PortletEditable("Appearance", "true")].
        /// </summary>
        public PortletEditableAttribute(string cate, string choice)
        {
            editable = choice;
            category = cate;
        }

        public string Editable
        {
            get { return editable; }
            set { editable = value; }
        }
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
    }

    public class PortletValueRequired : Attribute
    {
        string dependable = "";
        public PortletValueRequired(string dependency)
        {
            dependable = dependency;
        }
        public string Dependency
        {
            get { return dependable; }
            set { dependable = value; }
        }
    }

    /// <summary>
    /// Without the Attribute suffix, this class is applied by its full name. The first argument
    /// names the control kind, such as "dropdownlist", "multitext" or "saveblock". The second holds
    /// that control's setting, for dropdowns a pipe-separated option list such as "true|false".
    /// </summary>
    public class PortletControlType : Attribute
    {
        string controlType = "";
        string controlValue = "";
        string controlFrom = "";
        //current allowed control type :dropdownlist,multitext
        public PortletControlType(string atype, string avalue)
        {
            controlType = atype;
            controlValue = avalue;
        }
        /// <summary>
        /// The three-argument form also records ControlFrom; the two-argument form leaves it empty.
        /// </summary>
        public PortletControlType(string atype, string avalue,string aFrom)
        {
            controlType = atype;
            controlValue = avalue;
            controlFrom = aFrom;
        }
        public string ControlType
        {
            get { return controlType; }
            set { controlType = value; }
        }
        public string ControlValue
        {
            get { return controlValue; }
            set { controlValue = value; }
        }
        public string ControlFrom {

            get { return controlFrom; }
            set { controlFrom = value; }
        }
    }

    public class PropertyDescription : Attribute
    {
        string description = "";
        public PropertyDescription(string helpText)
        {
            description = helpText;
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }

    public class AllowMultiDependencyAttribute : Attribute
    {
        string allowMultiDependency = "";

        ///the value is true/false
        public AllowMultiDependencyAttribute(string allowed)
        {
            allowMultiDependency = allowed;
        }
        public string AllowMultiDependency
        {
            get { return allowMultiDependency; }
            set { allowMultiDependency = value; }
        }

    }

    /// <summary>
    /// Applied as [EditContentType("js")] on the client-script portlet's ScriptBlock.
    /// </summary>
    public class EditContentType : Attribute {
        string editType = "";

        public EditContentType(string lvalue)
        {
            editType = lvalue;
        }
        public string EditType
        {
            get { return editType; }
            set { editType = value; }
        }
    }
}
