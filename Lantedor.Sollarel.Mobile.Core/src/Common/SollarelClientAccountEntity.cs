using System;
using System.Xml.Serialization;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Sollarel client account entity wrapper
    /// </summary>
    [XmlRoot("SollarelClientAccount", IsNullable = false)]
    public class SollarelClientAccountEntity : SollarelEntity
    {
        /// <summary>
        /// Account id
        /// </summary>
        [XmlElement("AccountId", IsNullable = false)]
        public int AccountId { get; set; }

        /// <summary>
        /// Account name
        /// </summary>
        [XmlElement("AccountName", IsNullable = false)]
        public string AccountName { get; set; }

        /// <summary>
        /// Camera Count
        /// </summary>
        [XmlElement("CameraCount", IsNullable = false)]
        public int CameraCount { get; set; }

        /// <summary>
        /// Whether the account is accessible by the parent account
        /// </summary>
        [XmlElement("IsAccessibleByParentAccount", IsNullable = false)]
        public bool IsAccessibleByParentAccount { get; set; }

        /// <summary>
        /// User id
        /// </summary>
        [XmlElement("UserId", IsNullable = false)]
        public int UserId { get; set; }

        /// <summary>
        /// User role
        /// </summary>
        [XmlElement("UserRole", IsNullable = false)]
        public SollarelUserRole UserRole { get; set; }

        /// <summary>
        /// Default constructor for XML deserialization
        /// </summary>
        public SollarelClientAccountEntity()
            : base(SollarelEntityType.ClientAccount, true)
        {
            // XML deserialization uses this constructor, so it gives a defined role and a non-null
            // name when the elements are missing.
            UserRole = SollarelUserRole.Undefined;
            AccountName = string.Empty;
        }

        /// <summary>
        /// Default contructor
        /// </summary>
        /// <param name="accountId">Account id</param>
        /// <param name="userId">User id</param>
        /// <param name="accountName">Account name</param>
        /// <param name="cameraCount">Camera count</param>
        /// <param name="isAccessibleByParentAccount">Whether the account is accessible by the parent account</param>
        /// <param name="userRole">User's role in this account</param>
        public SollarelClientAccountEntity(int accountId, int userId, string accountName, int cameraCount, bool isAccessibleByParentAccount, SollarelUserRole userRole)
            : base(SollarelEntityType.ClientAccount, true)
        {
            // An empty name is rejected with ArgumentNullException as if it were null; the
            // parameterless constructor allows an empty name.
            if (string.IsNullOrEmpty(accountName))
            {
                throw new ArgumentNullException(nameof(accountName));
            }

            AccountId = accountId;
            UserId = userId;
            AccountName = accountName;
            CameraCount = cameraCount;
            IsAccessibleByParentAccount = isAccessibleByParentAccount;
            UserRole = userRole;
        }
    }
}
