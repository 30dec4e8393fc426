namespace PdbSyncClientLib
{
    /************************************************************************
     * This class refelcts the user login state as reflected by the         *
     * persisted user login settings.  N.B., this might be different than  *
     * the actual API login state.                                          *
     ************************************************************************/
    public class PdbLocalLoginState
    {
        /* If true, login is by password only; otherwise SSO is configured.     */
        public bool PasswordOnly { get; set; }

        /* If true, the switch user menu option is available.                    */
        public bool AllowUserSwitch { get; set; }

        /* The cached credentials of the last user, or null if there are none.  */
        public PdbUserInfo CachedCredentials { get; set; }

        /// <summary>
        /// Defaults to password-only login with user switching allowed and no cached user until
        /// persisted settings say otherwise.
        /// </summary>
        public PdbLocalLoginState()
        {
            PasswordOnly = true;
            AllowUserSwitch = true;
            CachedCredentials = null;
        }

        /********************************************************
         * Summarizes the cached user and the login settings.   *
         ********************************************************/
        public override string ToString()
        {
            // For example: Cached user "jdoe", SSO configured, no user switch.
            return (CachedCredentials == null ? "No cached credentials" : "Cached user \"" + CachedCredentials.m_UserName + "\"") +
                ( PasswordOnly ? ", password-only login" : ", SSO configured") + 
                ( AllowUserSwitch ? ", user switch allowed" : ", no user switch" );
        }
    }
}
