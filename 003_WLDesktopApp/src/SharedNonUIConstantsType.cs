/*
 * Holds string constants and no state or methods: a relative properties-file path, a bare equals
 * sign, and keys that each end in that sign.
 */
namespace WLDesktopApp
{
    public static class SharedNonUIConstantsType
    {
        /// <summary>
        /// Each key constant below ends with this same separator.
        /// </summary>
        public const string EQUALSIGN = "=";
        /// <summary>
        /// Verbatim string, so the backslash is a literal path separator rather than an escape; the
        /// path has no drive or root.
        /// </summary>
        public const string RELATIVE_SETUP_PATH_AND_FILE_NAME = @"DordaNix\WLSetup.properties";
        public const string COMPUTER_NAME_EQUALS = "ComputerName=";
        public const string INSTANCE_NAME_EQUALS = "InstanceName=";
        public const string IS_NT_AUTHENTICATION_NAME_EQUALS = "IsNTAuthentication=";
        public const string USER_NAME_EQUALS = "Username=";
        public const string PASSWORD_EQUALS = "Password=";
        public const string DATABASE_NAME_EQUALS = "DatabaseName=";
        public const string IS_DATABASE_IN_CLOUD_EQUALS = "IsDbInCloud=";
        /// <summary>
        /// These use a different naming style but keep the same key-plus-equals-sign form as the
        /// constants above.
        /// </summary>
        public const string MongoConnectionString_Equals = "MongoConnectionString=";
        public const string MongoDatabaseName_Equals = "MongoDatabaseName=";
        public const string MongoDatabaseUserName_Equals = "MongoDatabaseUserName=";
        public const string MongoDatabasePassword_Equals = "MongoDatabasePassword=";
        public const string CustomerId_Equals = "CustomerId=";
        public const string EmployeeCustomerId_Equals = "EmployeeCustomerId=";
    }
}
