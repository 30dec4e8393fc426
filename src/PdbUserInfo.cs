/*
 * Holds one user account's fields as public members marked [DataMember], so a data-contract
 * serializer writes and reads each under its field name; PdbLocalLoginState keeps one as its
 * cached credentials.
 */
using System;
using System.Runtime.Serialization;

namespace PdbSyncClientLib
{
    /************************************************************************
     * Serializable container used to remember the details of administered  *
     * user accounts in the database.                                       *
     ************************************************************************/
    [DataContract]
    public class PdbUserInfo
    {
        [DataMember] public string m_UserGUID;
        [DataMember] public string m_RegionGUID;
        [DataMember] public string m_UserName;
        [DataMember] public string m_FullName;
        [DataMember] public string m_Description;
        [DataMember] public string m_PhoneNo;
        [DataMember] public string m_Email;
        [DataMember] public string m_CustomInfo1;
        [DataMember] public string m_CustomInfo2;
        [DataMember] public string m_CustomInfo3;
        [DataMember] public string m_DeleteInfo;
        [DataMember] public int m_Privilege;
        [DataMember] public bool m_bDeleted;
        [DataMember] public bool m_bAccountDisabled;
        /// <summary>
        /// Nullable, so a serialized null stays distinct from false; readers must handle the
        /// missing case.
        /// </summary>
        [DataMember] public bool? m_bUserMustChange;
        [DataMember] public bool? m_bUserCannotChange;
        [DataMember] public int? m_FeatureMask;
    }
}
