/*
 * Declares two shared enums: page states numbered from 1, and a set of hash algorithm choices.
 */
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

using System.Security.Cryptography;


namespace PelsaTia.CommonHelper
{
    #region page core method
    public enum PageStatus
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero value matches no named state.
        /// </summary>
        Drafted = 1,
        Published = 2,
        InEdit = 3,
        Deleted = 4
    }

    #endregion


    #region encrypt and decrypt method
    public enum HashType
    {
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    #endregion
}
