/*
 * Collects the values shared by the library's non-UI code into one static class: text delimiters,
 * length and count limits, unit factors, database error fragments, relative file paths,
 * subscription, price and package identifiers, eBay endpoints and headers, and numeric folder ids.
 * Most members are compile-time consts, so their values are copied into each referencing assembly
 * when it is built, and an edited value reaches a caller only after that caller is rebuilt. The
 * static fields are initialized during type initialization in declaration order. The few methods
 * and properties derive values on every call: joined scope strings, hyphen-joined identifiers and
 * a fresh site-to-currency map. The shared HttpClient and the public static collections are
 * process-wide state seen by every caller.
 */
using ExcelDataReader;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis; 
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices; 
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace DordaNix.Library.Types
{
    /// <summary>
    /// Being static, the class has no instances. Its static fields are initialized the first time
    /// any static field or method is used, while reading a const never triggers that
    /// initialization. An exception in any field initializer, such as a duplicate key in one of the
    /// dictionaries below, surfaces as a TypeInitializationException and leaves every non-const
    /// member unusable for the rest of the process.
    /// </summary>
    public static class SharedNonUIConstants
    {
        /// <summary>
        /// Single characters are kept as char rather than string, so they can go straight to char
        /// overloads such as string.Split(char) or IndexOf(char).
        /// </summary>
        public const char TILDE = '~';
        public const char COMMA = ',';
        public const char EQUALSIGN = '=';
        public const char COLON = ':';
        /// <summary>
        /// This is a two-character token, so it is a string and a search for it must use string
        /// overloads; a search for COLON alone would also hit the colon inside it.
        /// </summary>
        public const string COLON_EQUALS = ":=";
        public const char SEMI_COLON = ';';
        /// <summary>
        /// Each is three characters long, so a lone ';' or '?' inside a value does not split it;
        /// only the whole sequence does. For example, splitting "a;|;b" on FIELD_DELIMITER gives
        /// "a" and "b".
        /// </summary>
        public const string FIELD_DELIMITER = ";|;";
        public const string OBJECT_DELIMITER = "?|?";
        /// <summary>
        /// Two pipes, so a single '|' inside a name or value is left intact, while text that itself
        /// contains "||" would be split at that point.
        /// </summary>
        public const string NAME_VALUE_SEPARATOR = "||";
        /// <summary>
        /// Holds the same character as COMMA, but as a separate literal, so changing one leaves the
        /// other as it is.
        /// </summary>
        public const char VALUE_SEPARATOR = ',';
        /// <summary>
        /// ISSUER, AUDIENCE and SECURITY_KEY are plain string consts. Whatever produces a value
        /// from them and whatever checks that value must use the same text, and as consts each side
        /// keeps its own copy until it is rebuilt.
        /// </summary>
        public const string ISSUER = "sellertool.example";
        public const string AUDIENCE = "WL API Clients";
        public const string SECURITY_KEY = "<jwt-signing-key>";

        /// <summary>
        /// Holds the same digits as CUSTOMER_ID_ADMIN_WL and as the Production entry of
        /// CustomerIdsOfSupport, written as three separate literals; editing one leaves the other
        /// two unchanged.
        /// </summary>
        public const string ProdTestAccountCustomerID = "72139704";                 // This id is useful for debugging issues that only arise in Production environment
        /// <summary>
        /// Same text as EBAY_USERID_BEST_DEALS_FOR_YOU_ONLY, again held as an independent literal.
        /// </summary>
        public const string ProdTestAccountUserID = "sampleseller01";               // This id is useful for debugging issues that only arise in Production environment
        /// <summary>
        /// The XML/HTML hexadecimal character reference for a line feed (0x0A). A markup parser
        /// turns it back into one newline character, while plain string code sees six literal
        /// characters.
        /// </summary>
        public const string NEWLINE_MARKER = "&#x0a;";

        //Constants related to SQLServerUtility
        public const string MASTER = "master";
        /// <summary>
        /// Key prefixes for key=value settings. Each already ends in '=', so the value is appended
        /// directly: DATABASE_NAME_EQUALS + "Sales" gives "DatabaseName=Sales", and cutting the
        /// prefix's length off a matching line leaves "Sales".
        /// </summary>
        public const string COMPUTER_NAME_EQUALS = "ComputerName=";
        public const string INSTANCE_NAME_EQUALS = "InstanceName=";
        public const string IS_NT_AUTHENTICATION_NAME_EQUALS = "IsNTAuthentication=";
        public const string USER_NAME_EQUALS = "Username=";
        public const string PASSWORD_EQUALS = "Password=";
        public const string DATABASE_NAME_EQUALS = "DatabaseName=";
        public const string IS_DATABASE_IN_CLOUD_EQUALS = "IsDbInCloud=";
        public const string ALL = "All";
        /// <summary>
        /// nameof yields the member's own name at compile time, so the value is "Overview".
        /// Renaming the constant therefore changes the string too, and any stored copy of the old
        /// text would stop matching.
        /// </summary>
        public const string Overview = nameof(Overview);

        /// <summary>
        /// A local default with TLS turned off by the ssl=false option. Its port repeats
        /// DefaultMongoPort as a separate literal, so the two must be edited together.
        /// </summary>
        public const string DefaultMongoConnectionString = "mongodb://localhost:27017/?ssl=false";
        /// <summary>
        /// Same text as DEFAULT_WL_SQL_INSTANCE_NAME and DEFAULT_WL_SQL_DATABASE_NAME, each held
        /// independently.
        /// </summary>
        public const string DefaultMongoDatabaseName = "DordaNix";
        /// <summary>
        /// A verbatim Windows absolute path with a trailing backslash, so a file name can be
        /// concatenated directly; Path.Combine also accepts it.
        /// </summary>
        public const string BackupDirectory = @"C:\MongoDbBackups\";

        public const int MaxImagesToBulkUpload = 250;
        public const string WLWebSvc_AppID = "<web-service-app-id>";
        public const string WLWebSvc_DevID = "<web-service-dev-id>";


        /// <summary>
        ///     Minimum number of minutes that can exist between 1) the current time and 2) the time that a batch of listings is 
        ///     scheduled to start.
        /// </summary>
        public const int MIN_MINUTES_FOR_SCHEDULED_LISTING = 10;
        /// <summary>
        /// Caps on text length for eBay titles and subtitles. A check that uses string.Length
        /// counts UTF-16 code units, so a character outside the Basic Multilingual Plane counts as
        /// two against the 80 or 55.
        /// </summary>
        public const int MAX_PRODUCT_TITLE_LENGTH_ON_EBAY = 80;
        public const int MAX_PRODUCT_SUBTITLE_LENGTH_ON_EBAY = 55;
        public const int MAX_PRODUCT_SKU_LENGTH = 50;
        public const int MAX_PRODUCT_STORAGE_LOC_BIN_LENGTH = 25;
        public const int MAX_PICTURE_LOC_LENGTH = 255;

        /// <summary>
        /// Centimetres per inch  - to convert a measurement from inches to centimetres
        /// </summary>
        public const double CENTIMETERS_PER_INCH = 2.54;

        /// <summary>
        /// Grams per pound - to convert a dimension from pounds to grams
        /// </summary>
        public const double GRAMS_PER_POUND = 453.59237;

        //Postgress-specific     
        public const string MUST_BE_UNIQUE = "must be unique";
        /// <summary>
        /// These are error text fragments, not whole messages, so matching one needs a
        /// contains-style test on the message. Such a test only succeeds when the server reports
        /// its messages in English.
        /// </summary>
        public const string ALREADY_HAS_A_DEFAULT = "already has a DEFAULT";
        public const string ALREADY_EXISTS = "already exists";
        public const string DOES_NOT_EXIST = "does not exist";
        public const string IS_NOT_A_CONSTRAINT = "is not a constraint";
        public const string ALREADY_HAS_A_PRIMARY_KEY = "already has a primary key";

        public const string DEFAULT_WL_SQL_INSTANCE_NAME = "DordaNix";
        public const string DEFAULT_WL_SQL_DATABASE_NAME = "DordaNix";

        /* MAX LENGTH CONSTANTS */
        public const int MAX_LENGTH_MFG = 100;
        /// <summary>
        /// The AMZN_ caps differ per field: 200 for the title; 100 for bullets, platinums and
        /// keywords; 1000 for generic keywords; and 2000 for the description. MAX_LENGTH_MFG above
        /// is a separate cap of 100.
        /// </summary>
        public const int MAX_LENGTH_AMZN_TITLE = 200;
        public const int MAX_LENGTH_AMZN_BULLETS = 100;
        public const int MAX_LENGTH_AMZN_PLATINUMS = 100;
        public const int MAX_LENGTH_AMZN_KEYWORDS = 100;
        public const int MAX_LENGTH_AMZN_GENERIC_KEYWORDS = 1000;
        public const int MAX_LENGTH_AMZN_DESCRIPTION = 2000;


        /// <summary>
        /// Their values are names such as "Cloudinary_APIKey", not the account values themselves,
        /// so changing one changes which stored setting matches it.
        /// </summary>
        public const string CLOUDINARY_ACCOUNT = "CloudinaryAccount";
        public const string CLOUDINARY_CLOUD_NAME = "Cloudinary_CloudName";
        public const string CLOUDINARY_API_KEY = "Cloudinary_APIKey";
        public const string CLOUDINARY_API_SECRET = "Cloudinary_APISecret";

        /// <summary>
        /// Maximum number of listings that can be submitted in a single job
        /// </summary>
        public const int MAX_LISTINGS_IN_A_JOB = 100;

        /// <summary>
        /// Minimum size of a picture that can be uploaded to eBay
        /// </summary>
        public const int MIN_PICTURE_SIZE_REQUIRED_BY_EBAY = 500;

        //file paths
        public const string RELATIVE_LOG_PATH_AND_FILE_NAME = @"DordaNix\Logs\wlLogs.csv";
        /// <summary>
        /// Relative paths with Windows backslashes that must be joined to a base folder, for
        /// example with Path.Combine. The log is a .csv while the setup log is a .txt.
        /// </summary>
        public const string RELATIVE_SETUP_LOG_PATH_AND_FILE_NAME = @"DordaNix\Logs\wlSetupLogs.txt";

        /// <summary>
        /// The .properties files sit directly in the DordaNix folder, next to the Logs folder used
        /// by the paths above.
        /// </summary>
        public const string RELATIVE_SETUP_PATH_AND_FILE_NAME = @"DordaNix\WLSetup.properties";
        
        public const string RELATIVE_BT_CONNECTION_PARAMS_PATH_AND_FILE_NAME = @"DordaNix\BTConnectionParams.properties";

        public const string RELATIVE_QA_END_POINTS_CONFIG_PATH_AND_FILE_NAME = @"DordaNix\QAEndPointConfig.properties";

        /// <summary>
        /// Each FTP target is an address, user name and password triple. The error report and
        /// feedback targets share the same address text, while the database upload target differs.
        /// </summary>
        public const string WL_FTP_ERROR_REPORTS_ADDR = @"ftp://ftp.sellertool.example:8889";
        /// <summary>
        /// An anonymous FTP login, where by long-standing convention the password field carries an
        /// email-shaped value instead of a real password.
        /// </summary>
        public const string WL_FTP_ERROR_REPORT_UN = @"anonymous";
        public const string WL_FTP_ERROR_REPORT_PWD = @"admin@sellertool.example";

        public const string WL_FTP_FEEDBACK_ON_WL_ADDR = @"ftp://ftp.sellertool.example:8889";
        public const string WL_FTP_FEEDBACK_ON_WL_UN = @"anonymous";
        public const string WL_FTP_FEEDBACK_ON_WL_PWD = @"admin@sellertool.example";

        public const string WL_FTP_DB_UPLOAD_ADDR = @"ftp://ftp.sellertool.example:8890";
        public const string WL_FTP_DB_UPLOADER_UN = @"anonymous";
        public const string WL_FTP_DB_UPLOADER_PWD = @"admin@sellertool.example";

        /// <summary>
        /// The address has no trailing slash, so any path appended to it must start with '/'.
        /// </summary>
        public const string WL_HTTP_DB_UPLOAD_ADDR = @"http://dbupload.sellertool.example";

        public const string WL_SUPPORT_EMAIL = "support@sellertool.example";

        /// <summary>
        /// Key names under which the user id, password and customer id are stored or passed, not
        /// the values themselves.
        /// </summary>
        public const string WL_USERID = "WLUserID";
        public const string WL_PASSWORD = "WLPwd";
        public const string WL_CUSTOMER_ID = "WLCustomerID";

        /// <summary>
        /// Maximum Number of "active" Listings Allowed for a Subscription level.
        /// </summary>
        public const string WL_MAX_NBR_ACTIVE_LISTINGS = "MaxNbrOfActiveListingsAllowed";

        /// <summary>
        /// The value of this string must be identical to the value of "SubscriptionItemId" of constant "WLMS_TYPE" in the WL Web Service 
        /// </summary>
        public const string ITEM_ID_OF_WL_SUBSCRIPTION = "WLMS";

        /// <summary>
        /// The value of this string must be identical to the value of "BeginnerITEM_ID"  in the WL Web Service 
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_BEGINNER = "BEGINNER";

        /// <summary>
        /// The value of this string must be identical to the value of "BronzeITEM_ID"  in the WL Web Service
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_BRONZE = "BRONZE";

        /// <summary>
        /// The value of this string must be identical to the value of "SilverITEM_ID"  in the WL Web Service
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_SILVER = "SILVER";

        /// <summary>
        /// The value of this string must be identical to the value of "GoldITEM_ID"  in the WL Web Service
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_GOLD = "GOLD";

        /// <summary>
        /// The value of this string must be identical to the value of "PlatinumITEM_ID"  in the WL Web Service
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_PLATINUM = "PLATINUM";

        /// <summary>
        /// The value of this string must be identical to the value of "DiamondITEM_ID"  in the WL Web Service
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_DIAMOND = "DIAMOND";

        /// <summary>
        /// The value of this string must be identical to the value of "EnterpriseITEM_ID"  in the WL Web Service
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE = "ENTERPRISE";
        /// <summary>
        /// These item ids write the tier size straight after ENTERPRISE. Because they differ as
        /// strings from the underscore spellings below, a value from one block never equals its
        /// counterpart in the other.
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE125 = "ENTERPRISE125";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE150 = "ENTERPRISE150";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE200 = "ENTERPRISE200";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE250 = "ENTERPRISE250";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE300 = "ENTERPRISE300";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE500 = "ENTERPRISE500";
        public const string ITEM_ID_OF_NOLOGO = "NOLOGO";

        /// <summary>
        /// Neither spelling defines a 400 size, although the hosted button ids further down include
        /// ENTERPRISE400.
        /// </summary>
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_125 = "ENTERPRISE_125";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_150 = "ENTERPRISE_150";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_200 = "ENTERPRISE_200";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_250 = "ENTERPRISE_250";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_300 = "ENTERPRISE_300";
        public const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_500 = "ENTERPRISE_500";


        //PriceId values   for prod  =========================================================
        //PriceId values begin -- used during billing
        //PriceId values   for prod  ============================= for V4 =======================================
        public const string Prod_PriceId_V4_Beginner = "price_1JeU81DgEQGoIsZtBVIt3rQJ";
        /// <summary>
        /// Price ids are opaque and must be copied exactly. Each set is keyed by environment (Prod
        /// or Sbox), plan version (V3 or V4) and tier.
        /// </summary>
        public const string Prod_PriceId_V4_Bronze = "price_1JeUAGDgEQGoIsZtbngSi9ln";
        public const string Prod_PriceId_V4_Silver = "price_1JeUAoDgEQGoIsZtXd1TeMxN";
        public const string Prod_PriceId_V4_Gold = "price_1JeUBLDgEQGoIsZtiO18bNfj";
        public const string Prod_PriceId_V4_Platinum = "price_1JeUBvDgEQGoIsZt5En7cfq6";
        public const string Prod_PriceId_V4_Diamond = "price_1JeUCRDgEQGoIsZtbfoflFrD";

        /// <summary>
        /// The V4 Ent150, Ent200, Ent250, Ent300 and Ent500 values are the same strings as their V3
        /// counterparts below, held as separate literals, so a change to one version's id does not
        /// reach the other.
        /// </summary>
        public const string Prod_PriceId_V4_Ent150 = "price_1JbyBDDgEQGoIsZtH9EW0Hb6";
        public const string Prod_PriceId_V4_Ent200 = "price_1JbyBXDgEQGoIsZtV2CNhcbt";
        public const string Prod_PriceId_V4_Ent250 = "price_1JbyBwDgEQGoIsZt6dUWw4aR";
        public const string Prod_PriceId_V4_Ent300 = "price_1JbyCMDgEQGoIsZtO7Lg1Mvy";
        /// <summary>
        /// Ent400 exists only in V4; V3 has Ent125 in its place.
        /// </summary>
        public const string Prod_PriceId_V4_Ent400 = "price_1JeUXLDgEQGoIsZtbpWCejAl";
        public const string Prod_PriceId_V4_Ent500 = "price_1JbyCgDgEQGoIsZtlleHnyJc";

        /// <summary>
        /// Ent1000 to Ent2000 appear only in V4, in both environments.
        /// </summary>
        public const string Prod_PriceId_V4_Ent1000 = "price_1NFi0SDgEQGoIsZtznCGEqgY";
        public const string Prod_PriceId_V4_Ent1500 = "price_1NFi3iDgEQGoIsZtozNE9zES";
        public const string Prod_PriceId_V4_Ent2000 = "price_1NFi4FDgEQGoIsZt1BiATaga";

        //PriceId values   for prod  ============================= for V3 =======================================
        public const string Prod_PriceId_V3_Beginner = "price_1JbxpMDgEQGoIsZtwHDTjGNd";
        public const string Prod_PriceId_V3_Bronze = "price_1Jby8gDgEQGoIsZtFGuQeOns";
        public const string Prod_PriceId_V3_Silver = "price_1Jby9JDgEQGoIsZtevtM1mRA";
        public const string Prod_PriceId_V3_Gold = "price_1Jby9lDgEQGoIsZtA0DdaLgW";
        public const string Prod_PriceId_V3_Platinum = "price_1JbyA9DgEQGoIsZtvnSKyYPs";
        public const string Prod_PriceId_V3_Diamond = "price_1JbyASDgEQGoIsZtV20V8Ubw";

        /// <summary>
        /// Ent125 is the only enterprise tier found in V3 and not in V4.
        /// </summary>
        public const string Prod_PriceId_V3_Ent125 = "price_1JbyArDgEQGoIsZtnpw8Y5iP";
        public const string Prod_PriceId_V3_Ent150 = "price_1JbyBDDgEQGoIsZtH9EW0Hb6";
        public const string Prod_PriceId_V3_Ent200 = "price_1JbyBXDgEQGoIsZtV2CNhcbt";
        public const string Prod_PriceId_V3_Ent250 = "price_1JbyBwDgEQGoIsZt6dUWw4aR";
        public const string Prod_PriceId_V3_Ent300 = "price_1JbyCMDgEQGoIsZtO7Lg1Mvy";
        public const string Prod_PriceId_V3_Ent500 = "price_1JbyCgDgEQGoIsZtlleHnyJc";
        //PriceId values end -- used during billing


        //PriceId values   for sandbox  ============================= for V4 =======================================
        public const string Sbox_PriceId_V4_Beginner = "price_1JeVIBDgEQGoIsZt9pyhOHzQ";
        /// <summary>
        /// The sandbox sets cover the same tiers as production with different ids, and repeat the
        /// same V3/V4 sharing for Ent150 to Ent300 and Ent500.
        /// </summary>
        public const string Sbox_PriceId_V4_Bronze = "price_1JeVInDgEQGoIsZtN22T9Rx6";
        public const string Sbox_PriceId_V4_Silver = "price_1JeVJFDgEQGoIsZteDysLYQw";
        public const string Sbox_PriceId_V4_Gold = "price_1JeVJgDgEQGoIsZt5ZDJVL1t";
        public const string Sbox_PriceId_V4_Platinum = "price_1JeVK4DgEQGoIsZtjtIubZmU";
        public const string Sbox_PriceId_V4_Diamond = "price_1JeVKZDgEQGoIsZtKX2RdyoZ";

        public const string Sbox_PriceId_V4_Ent150 = "price_1JbyWeDgEQGoIsZtMBYQfeck";
        public const string Sbox_PriceId_V4_Ent200 = "price_1JbyWzDgEQGoIsZthvkqMCW3";
        public const string Sbox_PriceId_V4_Ent250 = "price_1JbyXMDgEQGoIsZtqGuHlvuV";
        public const string Sbox_PriceId_V4_Ent300 = "price_1JbyXgDgEQGoIsZtjzCO16un";
        public const string Sbox_PriceId_V4_Ent400 = "price_1JeVMyDgEQGoIsZttWMRxxyb";
        public const string Sbox_PriceId_V4_Ent500 = "price_1JbyY0DgEQGoIsZtdBUIz9rw";

        public const string Sbox_PriceId_V4_Ent1000 = "price_1NFi5TDgEQGoIsZtX5DRJj6u";
        public const string Sbox_PriceId_V4_Ent1500 = "price_1NFi6YDgEQGoIsZt47jLcHQ9";
        public const string Sbox_PriceId_V4_Ent2000 = "price_1NFi6sDgEQGoIsZtIxXRGaLA";

        //PriceId values for sandbox  ============================= for V3 =======================================
        public const string Sbox_PriceId_V3_Beginner = "price_1JbyTXDgEQGoIsZtOVirxphZ";
        public const string Sbox_PriceId_V3_Bronze = "price_1JbyUSDgEQGoIsZtM1eEbVJ0";
        public const string Sbox_PriceId_V3_Silver = "price_1JbyUlDgEQGoIsZtQD639A8P";
        public const string Sbox_PriceId_V3_Gold = "price_1JbyV1DgEQGoIsZtmRXHMmne";
        public const string Sbox_PriceId_V3_Platinum = "price_1JbyVMDgEQGoIsZtObH1TwIG";
        public const string Sbox_PriceId_V3_Diamond = "price_1JbyVhDgEQGoIsZt8GmlG6iG";

        public const string Sbox_PriceId_V3_Ent125 = "price_1JbyWEDgEQGoIsZtiVPM8CA6";
        public const string Sbox_PriceId_V3_Ent150 = "price_1JbyWeDgEQGoIsZtMBYQfeck";
        public const string Sbox_PriceId_V3_Ent200 = "price_1JbyWzDgEQGoIsZthvkqMCW3";
        public const string Sbox_PriceId_V3_Ent250 = "price_1JbyXMDgEQGoIsZtqGuHlvuV";
        public const string Sbox_PriceId_V3_Ent300 = "price_1JbyXgDgEQGoIsZtjzCO16un";
        public const string Sbox_PriceId_V3_Ent500 = "price_1JbyY0DgEQGoIsZtdBUIz9rw";


        //PayPal HostedButtonId values for sandbox start ============================
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_WITH_TRIAL = "4NSF5A3U2NZQN";
        /// <summary>
        /// Hosted button ids come in pairs per tier, one with a trial and one without. The sandbox
        /// and production blocks cover the same thirteen tiers: Beginner to Diamond, then
        /// Enterprise 125 to 500 including 400.
        /// </summary>
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_NO_TRIAL = "7ELXBER7DZH86";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_BRONZE_WITH_TRIAL = "DYN5RX4Z39VMG";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_BRONZE_NO_TRIAL = "SERRFKVTPMAE4";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_SILVER_WITH_TRIAL = "TS8N4MHJBFYAY";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_SILVER_NO_TRIAL = "CWP5GX3FNRJRE";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_GOLD_WITH_TRIAL = "JQCLC6VQAGJ5G";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_GOLD_NO_TRIAL = "KNZZERBFPW7F2";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_WITH_TRIAL = "ZQ8WRUGMMZ64S";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_NO_TRIAL = "33HZ2PXPVQKDA";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_WITH_TRIAL = "48CKV8QDX88ML";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_NO_TRIAL = "DYM9PUFHPD57C";

        /// <summary>
        /// Button ids and price ids are separate schemes with different tier sets; ENTERPRISE125
        /// has buttons here although V4 prices have no Ent125.
        /// </summary>
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_WITH_TRIAL = "EFQJP7CD85YRQ";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_NO_TRIAL = "88KD4KMLWCEWY";

        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_WITH_TRIAL = "DBWYF6XNQQ2BE";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_NO_TRIAL = "BPC9J4GXSTUU8";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_WITH_TRIAL = "KEW8JKYSWHGQJ";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_NO_TRIAL = "3R36STUAWCSQN";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_WITH_TRIAL = "456FV5EKZS9JL";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_NO_TRIAL = "TB7R39Z5E9RQ4";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_WITH_TRIAL = "WC23R7KJ2BXXA";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_NO_TRIAL = "QLH38VAPCBM7C";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_WITH_TRIAL = "E54S6UNWEBZLA";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_NO_TRIAL = "D7TGVGS7EH5N6";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_WITH_TRIAL = "HR4PUUVWBF98E";
        public const string SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_NO_TRIAL = "ELJXRUHAA785A";
        //PayPal HostedButtonId values for sandbox end ============================
        //==========================================================================



        //PayPal HostedButtonId values for prod begin ============================
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_WITH_TRIAL = "TBP4Y7PKA356S";
        /// <summary>
        /// Production button ids use the same layout and tier set as the sandbox block, so the
        /// environment decides which block applies.
        /// </summary>
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_NO_TRIAL = "8CAZGULEQLNC4";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_BRONZE_WITH_TRIAL = "Q9DPPWEXS7MQY";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_BRONZE_NO_TRIAL = "UTAMD2GJFP672";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_SILVER_WITH_TRIAL = "84FX7N669GG6Y";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_SILVER_NO_TRIAL = "HMZQD8B8VE7CG";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_GOLD_WITH_TRIAL = "HHMD4JPNVD5B2";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_GOLD_NO_TRIAL = "6NK3MZHR8W5XC";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_WITH_TRIAL = "ENPE6TUD6RPJ4";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_NO_TRIAL = "DRLM6B22BB7MA";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_WITH_TRIAL = "G4Q2HMFRYM9H6";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_NO_TRIAL = "V3V6UN5T4MCKA";

        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_WITH_TRIAL = "QUJB6PZD9MZHA";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_NO_TRIAL = "H2JFTH9F7LHBN";

        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_WITH_TRIAL = "YJVPFZ6QVY9BE";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_NO_TRIAL = "Y22YJM44Y94R6";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_WITH_TRIAL = "PTRW4J6PJCJPJ";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_NO_TRIAL = "WJE6S957HKQCC";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_WITH_TRIAL = "CTDHQQKGSBQ64";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_NO_TRIAL = "H6ZQZUCQ5ERCJ";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_WITH_TRIAL = "UBXG3XLP4FPA8";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_NO_TRIAL = "H4K4G7T2VZ8D4";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_WITH_TRIAL = "EKQH3L7Q35EE4";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_NO_TRIAL = "8DLJBXAV9XVFU";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_WITH_TRIAL = "NHTTSKYLTBBFS";
        public const string PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_NO_TRIAL = "T5BJDQAX2A6EW";
        //PayPal HostedButtonId values for prod end ============================
        //==========================================================================

        public const int DEFAULT_TRIAL_PERIOD_IN_DAYS = 15;
        /// <summary>
        /// Package codes are opaque tokens, one per package size from 50 to 500000 plus an
        /// unlimited one. A size cannot be read from the text, so mapping a code to a size takes an
        /// exact comparison against each constant.
        /// </summary>
        public const string PackageCode50 = "PolafgakaKKASOPma21345xadjquqap023ZZ!GTyandlqipsplo39ajallpqmqASkdsmasdsadmasXXLPa";
        public const string PackageCode100 = "LkaspPpasa@9000!MlaowmaPPasklweoirewioasdsadkl/asdAJKSDKlll232QERxz03sdewe56aPaPla";
        public const string PackageCode250 = "hJUASSKOyhMMMklo340as0-saasasoplqweqKKSDKAkskdkLSLDL23341KJASDKASksdkasdLASL383AKK";
        public const string PackageCode500 = "UKLkKSKoallASlopIKLaksdakjAKSDKLllalLLALLlasaooq929kasdlaASAL02342KLASL12jhjqwejLA";
        public const string PackageCode1000 = "lkasklsdklIQWOllll9121ASDAD123ASDASKLOQWkasjk942309KASLDKasdl2423KALDKkasdklask21A";
        public const string PackageCode2500 = "lkasklsdklIQWOljukassakasjk942309KASkasdklask21ASLDL233maPPaskquqap023ZZ!G23429kas";
        public const string PackageCode5000 = "lkao39ajallpqmquqaOljukassakasjkklask21Kdklask21AhMMMklo340asL12jhjqwe429kaSlopIKs";
        public const string PackageCode7500 = "lAhMMMksk21ASLDLplqweqK233mIQWAhMMMk1AhMMMklo340asL122jhjqipspl21AhMMMklklo34429ka";
        public const string PackageCode10000 = "lkao39ajallpklaASp023ZZ!GTyanfgakaKKAuqk2llll9121ASDZZ!G23429340asL12jhjk94230S9KA";
        public const string PackageCode25000 = "ui2901msuiel09skoalpeipasddedosdasldaskdaslopwioeuidhcnuxppqwlls098olpkioswlpscmxA";
        public const string PackageCode50000 = "782jislpwioamlzaalpwopslithncsliopasddedosdasldaskdaslopwioeuidhcnuxppuwklsopqqzal";
        public const string PackageCode100000 = "QHSmlaopw45twSDWLPxxmaQghakwlpsliopasddedosdasldaskdaslopwioeuidhcnu3HWLP56AqPPlaZ";
        public const string PackageCode200000 = "aQghakwlpslioplq0o234lkazmqpasddedosdasldaskdauaw3dmaslopwioeuidhcnu3HWLP56AqPPlaZ";
        public const string PackageCode300000 = "aqws2145maSDWLPxxmaQghakwlpsliopasdplqamkllopwioeuidhcnu3HWLP56AqPPlploqp789ao1maZ";
        public const string PackageCode400000 = "iklqkaoplmxbnzhakwlpsliopasddedosikalow784901hcnu3HWLP56AqPPl1kiqlofghanmfpler09aZ";
        public const string PackageCode500000 = "plokmfjuger8950oqklpsliopasddedosdaslplo0pq395jfhqmuidhcnu3HWLPolqopemdcalpAqPPlaZ";
        public const string PackageCodeUnlimited = "DZZ!G23429allMMklo340as009KASkasdklask2kfgakaKKASOPmGlIQWOllll9121A9KAQWOllll9121A";

        /// <summary>
        /// A distinct token for the invalid package state, compared the same exact way as the size
        /// codes.
        /// </summary>
        public const string PackageCodeInvalid = "dklIQWOl29allMMksdlaASA42KLASL12Skasdkl1dklIQWOlASLDL2aKKASOPma2134Pqu9KAllll9121A";

        /// <summary>
        /// Enabled and disabled are two separate tokens rather than one token plus a flag, so a
        /// value that equals neither belongs to neither state.
        /// </summary>
        public const string PackageCodeDEEnabled = "23n2332k42nmdsidurwermsdnd";
        public const string PackageCodeDEDisabled = "5m35mdmsdmsdms4rm3mrmrmwef";

        /// <summary>
        /// The same on/off token scheme, applied to the no-logo option.
        /// </summary>
        public const string PackageCodeNoLogoEnabled = "2342323sefosof1";
        public const string PackageCodeNoLogoDisabled = "345xzcklla12312";

        /// <summary>
        /// This constant represents the 'FREE PACK' or the 'FREE SUBSCRIPTION'. 
        /// </summary>
        public const string SUBSCRIPTION_FREEPACK = "AASAKQWNN2323M121M10Q9SDSJSWIAKLWE";

        /// <summary>
        /// This constant represents the 'BEGINNER' subscription level. Don't change this constant on the WL app under any circumstances. 
        /// </summary>
        public const string SUBSCRIPTION_BEGINNER = "8ALWOPS901MALOPzaqopHiO01PALPQOPXl";

        /// <summary>
        /// This constant represents the 'BRONZE' subscription level. Don't change this constant on the WL app under any circumstances. 
        /// </summary>
        public const string SUBSCRIPTION_BRONZE = "SDWKWPQMMWKKS90QMWK4MMS89MKSILWO78";

        /// <summary>
        /// This constant represents the 'SILVER' subscription level. Don't change this constant on the WL app under any circumstances. 
        /// </summary>
        public const string SUBSCRIPTION_SILVER = "912NASAKIW9120PWOSMSKWMMKSSLLEMQOP";

        /// <summary>
        /// This constant represents the 'GOLD' subscription level. Don't change this constant on the WL app under any circumstances. 
        /// </summary>
        public const string SUBSCRIPTION_GOLD = "JUQOPLWEMJILIEOPWKAILOWIOSP99101RR";

        /// <summary>
        /// This constant represents the 'PLATINUM' subscription level. Don't change this constant on the WL app under any circumstances. 
        /// </summary>
        public const string SUBSCRIPTION_PLATINUM = "SKSDSIWEOPXCMKDMWEKALPASAOW9010DMM";

        /// <summary>
        /// This constant represents the 'DIAMOND' subscription level. Don't change this constant on the WL app under any circumstances. 
        /// </summary>
        public const string SUBSCRIPTION_DIAMOND = "ISOQWPXMJSDMPPASWSLOPMM3910JSKLLPW";

        /// <summary>
        /// This constant represents the 'ENTERPRISE' subscription level. Don't change this constant on the WL app under any circumstances. 
        /// </summary>
        public const string SUBSCRIPTION_ENTERPRISE = "7AHWLOP10SWLGHDMXVBQLPowmlpooaq23P";

        /// <summary>
        /// Credentials travel in pairs, consumer key with consumer secret and app id with app
        /// secret, and each pair has to come from the same registered application.
        /// </summary>
        public const string TWITTER_CONSUMER_KEY = "<twitter-consumer-key>";
        public const string TWITTER_CONSUMER_SECRET = "<twitter-consumer-secret>";
        public const string FACEBOOK_APPID = "<facebook-app-id>";
        public const string FACEBOOK_APP_SECRET = "<facebook-app-secret>";


        /// <summary>
        /// Each value is the tag text looked for in an invoice template. The buyer block has a
        /// phone tag, which the seller block below does not.
        /// </summary>
        public const string INVOICE_TAG_BUYER_NAME = "BuyerName";
        public const string INVOICE_TAG_BUYER_STREET = "BuyerStreet";
        public const string INVOICE_TAG_BUYER_STREET1 = "BuyerStreet1";
        public const string INVOICE_TAG_BUYER_STREET2 = "BuyerStreet2";
        public const string INVOICE_TAG_BUYER_CITY = "BuyerCity";
        public const string INVOICE_TAG_BUYER_STATE_OR_PROVINCE = "BuyerStateOrProvince";
        public const string INVOICE_TAG_BUYER_POSTAL_CODE = "BuyerPostalCode";
        public const string INVOICE_TAG_BUYER_COUNTRY_NAME = "BuyerCountryName";
        public const string INVOICE_TAG_BUYER_PHONE = "BuyerPhone";

        public const string INVOICE_TAG_SELLER_NAME = "SellerName";
        public const string INVOICE_TAG_SELLER_STREET = "SellerStreet";
        public const string INVOICE_TAG_SELLER_STREET1 = "SellerStreet1";
        public const string INVOICE_TAG_SELLER_STREET2 = "SellerStreet2";
        public const string INVOICE_TAG_SELLER_CITY = "SellerCity";
        public const string INVOICE_TAG_SELLER_STATE_OR_PROVINCE = "SellerStateOrProvince";
        public const string INVOICE_TAG_SELLER_POSTAL_CODE = "SellerPostalCode";
        public const string INVOICE_TAG_SELLER_COUNTRY_NAME = "SellerCountryName";

        /// <summary>
        /// Tag values are case-sensitive text: SubTotal has a capital T, so a template spelling it
        /// differently would not match an exact comparison.
        /// </summary>
        public const string INVOICE_TAG_SALE_DATE = "SaleDate";
        public const string INVOICE_TAG_ITEM_ID = "ItemID";
        public const string INVOICE_TAG_ITEM_TITLE = "ItemTitle";
        public const string INVOICE_TAG_QUANTITY = "Quantity";
        public const string INVOICE_TAG_UNIT_PRICE = "UnitPrice";
        public const string INVOICE_TAG_SUBTOTAL = "SubTotal";
        public const string INVOICE_TAG_SHIPPING_SERVICE_DESC = "ShippingServiceDescription";
        public const string INVOICE_TAG_SHIPPING_CHARGED = "ShippingCharged";
        public const string INVOICE_TAG_SALES_TAX_AMOUNT = "SalesTaxAmount";
        public const string INVOICE_TAG_ADJUSTMENT_AMOUNT = "AdjustmentAmount";
        public const string INVOICE_TAG_TOTAL_QUANTITY = "TotalQuantity";
        public const string INVOICE_TAG_ORDER_TOTAL = "OrderTotal";
        public const string INVOICE_TAG_CURRENCY = "Currency";


        /// <summary>
        /// Maximum Number of images (including the "gallery" image) that can be associated with an eBay item.
        /// </summary>
        public const int MAX_IMAGE_COUNT = 12;

        /// <summary>
        /// Catalog Manager: A catalog is considered to be "expiring imminently" if the catalog manager has not looked at it 
        /// for at least this many days and the catalog is not associated with any listings and the user has not manually 
        /// flagged it as to be be retained. 
        /// </summary>
        public const int CM_UPDATE_INTERVAL_IN_DAYS = 30;
        /// <summary>
        /// THUMBNAIL_HEADER_NAME and LOCAL_THUMBNAIL_HEADER_NAME below are both built from this
        /// value, not from LOCAL_THUMBNAIL_COLUMN_NAME.
        /// </summary>
        public const string THUMBNAIL_COLUMN_NAME = "Thumbnail";
        public const string LOCAL_THUMBNAIL_COLUMN_NAME = "Thumbnail_From_LocalPath";

        /// <summary>
        /// Prefixes placed in front of an id: WL_EBAYID_PREFIX + "123" gives "WL-123". Removing
        /// them means cutting 3 or 2 characters respectively.
        /// </summary>
        public const string WL_EBAYID_PREFIX = "WL-";
        public const string WL_BASEID_PREFIX = "B-";

        public const string SHOW_PAID_FEATURES = "Show Paid Features";
        public const string VIDEO_LIBRARY = "videoLibrary";
        public const string WL_PAGEID_REGISTER = "register";

        public const int BASE_SUBSCRIPTION_LEVEL = 112976;

        /// <summary>
        /// The UK entry's value is "GB", not "UK", so comparisons must use the value rather than
        /// the constant's name.
        /// </summary>
        public const string INTL_SITE_VISIBILITY_AUSTRALIA = "AU";
        public const string INTL_SITE_VISIBILITY_NORTH_AMERICA = "NA";
        public const string INTL_SITE_VISIBILITY_UK = "GB";

        /// <summary>
        /// Separate caps for general work, picture uploads and item fetches, so the picture
        /// uploader cap of 3 does not limit the other two.
        /// </summary>
        public const int MAX_TASKS_IN_PARALLEL = 5;
        public const int MAX_PICTURE_UPLOADER_TASKS = 3;
        public const int MAX_GET_ITEM_TASKS_IN_PARALLEL = 5;

        /// <summary>
        /// With MAX_LISTINGS_IN_A_JOB at 100, a batch that respects both limits holds 5 to 100
        /// listings, and a batch of 4 falls below the minimum.
        /// </summary>
        public const int MINIMUM_NUMBER_OF_LISTINGS_FOR_BATCH_SUBMISSION = 5;
        /// <summary>
        /// A DordaNix system column that is used to mark a row as "deleted", when insertion/deletion/updation of rows happens at a later point after 
        /// a CSV import. Also see: CSVDataReader.READER_CONTEXT and CSVDataGatherer.DataGathererContext
        /// </summary>
        public const string DELETED_COLUMN_NAME = "__IsDeleted__";

        /// <summary>
        /// Static rather than const because Environment.NewLine is only known at run time: "\r\n"
        /// on Windows and "\n" elsewhere. Appending two of them to text that ends without a newline
        /// leaves exactly one empty line.
        /// </summary>
        public static string                        INSERT_ONE_BLANK_LINE                   = Environment.NewLine + Environment.NewLine;
        /// <summary>
        /// Padded with a space on each side so it can sit between two fragments without adding
        /// spaces: "SELECT * FROM T" + WHERE + "Id = 1" gives "SELECT * FROM T WHERE Id = 1".
        /// </summary>
        public const string                         WHERE                                   = " WHERE ";
        /// <summary>
        /// Static because DateTime has no const form. DateTime comparisons ignore Kind, so
        /// comparing this UTC value with a local time compares raw ticks unless the local value is
        /// converted with ToUniversalTime first.
        /// </summary>
        public static DateTime                      END_OF_CENTURY                          = new DateTime(2100, 1, 1, 00, 00, 00, DateTimeKind.Utc);
        /// <summary>
        /// Built at type initialization. On Windows it becomes "Thumbnail\r\n(UploadedPath)", which
        /// puts the suffix on a second header line; the local header below also starts with
        /// THUMBNAIL_COLUMN_NAME.
        /// </summary>
        public static string                        THUMBNAIL_HEADER_NAME                   = THUMBNAIL_COLUMN_NAME                 + Environment.NewLine + "(UploadedPath)";
        public static string                        LOCAL_THUMBNAIL_HEADER_NAME             = THUMBNAIL_COLUMN_NAME                 + Environment.NewLine + "(LocalPath)";
        /// <summary>
        /// These are strings rather than chars, each one character long: START + "Size" + END gives
        /// "{Size}".
        /// </summary>
        public const string                         CUSTOM_FIELD_START_MARKER               = "{";
        public const string                         CUSTOM_FIELD_END_MARKER                 = "}";
        /// <summary>
        /// Ends in an underscore, so a suffix is appended directly: REFRESHED_FEES_UPTO + "X" gives
        /// "RefreshedFeesUpto_X".
        /// </summary>
        public const string                         REFRESHED_FEES_UPTO                     = "RefreshedFeesUpto_";
        public const string                         BILLING_METHOD_BASED_ON_ACTIVE_LISTINGS = "UYATHX5634QKILAOP";  //Do not change this value under any circumstances. If needed, please make a new constant, with a new constant name and a new string value.
        public const string                         BILLING_METHOD_BASED_ON_SUBSCRIPTION_LEVEL = "UYAPOILQOPQMMAHYW"; //Do not change this value under any circumstances. If needed, please make a new constant, with a new constant name and a new string value.

        //Required by authentication logic
        public const string                         ENCODED_VALUE_1                         = "UIJKILOAPUTNBHJ";       
        /// <summary>
        /// These values are compared as whole strings. The numbering jumps from 5 to 10, with no 6
        /// to 9 defined.
        /// </summary>
        public const string                         ENCODED_VALUE_2                         = "ZHJAPLO0LAOMKAA";
        public const string                         ENCODED_VALUE_3                         = "HUAYMOKLPAUJKUY";
        public const string                         ENCODED_VALUE_4                         = "4LMK0OPALOWOPAQ";
        public const string                         ENCODED_VALUE_5                         = "UIOLAPUWMKLOSOA";


        // Note: do not change these values under ANY circumstances
        public const string                         ENCODED_VALUE_10                        = "iowklopamlIAQLP";
        public const string                         ENCODED_VALUE_11                        = "qagetamdx73kmap";
        public const string                         ENCODED_VALUE_12                        = "8UILOP0YYHNMKLO";
        public const string                         ENCODED_VALUE_13                        = "iop90tgyhnjksml";
        public const string                         ENCODED_VALUE_14                        = "9iolki90potyokm";
        public const string                         ENCODED_VALUE_15                        = "qwikldnmghy786a";
        public const string                         ENCODED_VALUE_UNLIMITED                 = "IOPALIEKLNFHQWL";

        /// <summary>
        /// Placeholder values  => values that are temporarily used in stringifications do not represent the final values that will 
        /// be returned to the user. 
        /// </summary>
        public const string                         CLEAR_ALL_VALUES                        = "%__CLEAR_ALL_VALUES__%";
        public const string                         NONE                                    = "None";
        public const string                         MOTORS_VEHICLE                          = "MOTORS_VEHICLE";

        /// <summary>
        /// A settings key whose value is the key name itself, not a directory path.
        /// </summary>
        public const string                         SETTING_DIRECTORY_NAME_FOR_EXPORTED_CSVS = "DirectoryNameForExportedCSVs";

        /// <summary>
        /// Wrapped in double underscores like DELETED_COLUMN_NAME. CF_DB_COL_NM_PREFIX + "Color"
        /// gives "__CF__Color", and a prefix test such as StartsWith finds such columns.
        /// </summary>
        public const string CF_DB_COL_NM_PREFIX = "__CF__";
        public const int MAX_NBR_OF_SELECTED_RECORDS_ALLOWED_FOR_NON_SUBSCRIBER = 2;
        /// <summary>
        /// Only one endpoint constant exists for both keys, so the key is the only thing that
        /// differs between test and production calls.
        /// </summary>
        public const string EASYPOST_API_KEY_TEST = "<easypost-test-api-key>";
        public const string EASYPOST_API_KEY_PROD = "<easypost-prod-api-key>";
        /// <summary>
        /// No trailing slash, so a resource path appended to it needs a leading slash, for example
        /// + "/addresses".
        /// </summary>
        public const string EASYPOST_ENDPOINT_URL = "https://api.easypost.com/v2";
        public const string PARSE_APP_ID = "<parse-app-id>";
        public const string PARSE_NET_KEY = "<parse-net-key>";
        /// <summary>
        /// Test-only integration id, user name and password; no production counterparts are defined
        /// in this class.
        /// </summary>
        public const string STAMPS_DOT_COM_INTEGRATION_ID_TEST = "<stamps-integration-id>";
        public const string STAMPS_DOT_COM_USER_NAME_TEST = "<stamps-test-user-name>";
        public const string STAMPS_DOT_COM_PASSWORD_TEST = "<stamps-test-password>";

        //===============================================================================
        public const string ACCESS_TOKEN = "AccessToken";
        /// <summary>
        /// Key names for stored token fields, not token values.
        /// </summary>
        public const string TOKEN_TYPE = "TokenType";
        public const string REFRESH_TOKEN = "RefreshToken";
        /// <summary>
        ///     Id of a Customer is the "rootsUserID" of the user for their Online Account. 
        /// </summary>
        public const string CustomerIdMiraVik                    = "46017650";
        /// <summary>
        /// Customer ids are digit strings kept as text and compared as text, so "4271045" and
        /// "04271045" would count as different ids.
        /// </summary>
        public const string CustomerIdNorvirex                  = "4271045";
        public const string CustomerIdGartaVia                    = "90659219";
        public const string CustomerIdVeldaNo                     = "80576614";
        /// <summary>
        /// Both support ids appear as keys of CustomerIdsOfSupport, and Support1 maps to Support2
        /// in mapOfNewCustomerIdByOldCustomerId.
        /// </summary>
        public const string CustomerIdWLSupport1                    = "54401913";
        public const string CustomerIdWLSupport2                    = "64844377";
        public const string CustomerIdZaltaRex            = "82971480";

        public const string VeldaNo_ListingImported_WebhookUrl = "https://www.partner-webhooks.example/ebayListingReady.cfm";
        public const string WL_CHAT_URL = "https://lc.chat/now/8586906/";   // This is used in ErrorMsgs.HEreIsLinkToWLSupportChat
        //===============================================================================

        public const string STRING_TO_APPEND_FOR_CUSTOM_SORT = "_CustomSort";
        /// <summary>
        /// Ends with "id=", so a file id is appended directly to form the view address.
        /// </summary>
        public const string GOOGLE_DRIVE_BASE_PATH_FOR_UPLOADED_PICTURES = "https://drive.google.com/uc?export=view&id=";
        public const int END_LISTING_CUTOFF_TIME_IN_MINS = 30;
        /// <summary>
        /// Same text as ProdTestAccountCustomerID, held as its own literal.
        /// </summary>
        public const string CUSTOMER_ID_ADMIN_WL = "72139704";
        public const string EBAY_USERID_BEST_DEALS_FOR_YOU_ONLY = "sampleseller01";
        /// <summary>
        /// eBay error codes held as strings for comparison with code text;
        /// ErrorCode_InvalidPageNumber and ErrorCode_SystemError further down use the same form.
        /// </summary>
        public const string eBayError_ItemCannotBeAccessed = "17";
        public const string eBayError_ItemNotFound = "21549";

        //System folders for listings
        public const int SYS_FOLDER_LISTING_SYSTEM_FOLDERS = -1;
        /// <summary>
        /// Negative ids (-1 to -3) name groups of folders and positive ids name folders. The
        /// positive run has gaps at 11–14, 22–29, 34–38 and 44–45, so ranges cannot be assumed
        /// contiguous, and new ids must not reuse an existing value.
        /// </summary>
        public const int SYS_FOLDER_LISTING_RULE_BASED_FOLDERS = -2;
        public const int SYS_FOLDER_LISTING_USER_MANAGED_FOLDERS = -3;
        public const int SYS_FOLDER_LISTING_ALL_LISTINGS = 1;
        public const int SYS_FOLDER_LISTING_UNARCHIVED_LISTINGS = 2;
        public const int SYS_FOLDER_LISTING_ARCHIVED_LISTINGS = 3;
        public const int SYS_FOLDER_LISTING_WORK_IN_PROGRESS = 4;
        public const int SYS_FOLDER_LISTING_SUBMISSION_ERRORS = 5;
        public const int SYS_FOLDER_LISTING_SCHEDULED_LISTINGS = 6;
        public const int SYS_FOLDER_LISTING_ACTIVE_LISTINGS = 7;
        public const int SYS_FOLDER_LISTING_ENDED_LISTINGS = 8;
        public const int SYS_FOLDER_LISTING_SOLD_LISTINGS = 9;
        public const int SYS_FOLDER_LISTING_UNSOLD_LISTINGS = 10;
        public const int SYS_FOLDER_LISTING_SCHEDULED_BY_WL_LISTINGS = 15;
        public const int SYS_FOLDER_LISTING_SCHEDULED_ON_EBAY_LISTINGS = 16;
        public const int SYS_FOLDER_LISTING_ACTIVE_FIXED_PRICE_LISTINGS = 17;
        public const int SYS_FOLDER_LISTING_ACTIVE_AUCTION_LISTINGS = 18;
        public const int SYS_FOLDER_LISTING_ACTIVE_OUT_OF_STOCK_LISTINGS = 19;
        public const int SYS_FOLDER_LISTING_ACTIVE_HAVING_GALLERY_PICTURE_ERROR = 20;
        public const int SYS_FOLDER_LISTING_STATUS_ACTIVE_BUT_PAST_END_TIME = 21;
        public const int SYS_FOLDER_LISTING_UNSOLD_AUCTIONS = 30;
        public const int SYS_FOLDER_LISTING_UNSOLD_FIXED_PRICE = 31;
        public const int SYS_FOLDER_LISTING_UNSOLD_RELISTABLE = 32;
        public const int SYS_FOLDER_LISTING_ACTIVE_WITH_UNANSWERED_QUESTIONS = 33;
        public const int SYS_FOLDER_LISTING_LISTED_ON_SHOPIFY = 39;
        public const int SYS_FOLDER_LISTING_NOT_LISTED_ON_SHOPIFY = 40;
        public const int SYS_FOLDER_LISTING_LISTED_ON_ETSY = 41;
        public const int SYS_FOLDER_LISTING_NOT_LISTED_ON_ETSY = 42;
        public const int SYS_FOLDER_LISTING_WITHOUT_ANY_PICTURES = 43;
        public const int SYS_FOLDER_LISTING_SOLD_UNPAID_FOR_MORE_THAN_11_DAYS = 46;
        public const int SYS_FOLDER_LISTING_WAITING_TO_UPLOAD = 47;

        //System folders for listing templates
        public const int SYS_FOLDER_LISTING_TEMPLATE_ALL_LISTING_TEMPLATES = 1;
        /// <summary>
        /// Template folder ids reuse 1 to 11 in their own numbering, overlapping the listing folder
        /// values, so an id means nothing without knowing which kind of folder it belongs to.
        /// </summary>
        public const int SYS_FOLDER_LISTING_TEMPLATE_UNARCHIVED_LISTING_TEMPLATES = 2;
        public const int SYS_FOLDER_LISTING_TEMPLATE_WITH_SUBMISSION_ERROR = 3;
        public const int SYS_FOLDER_LISTING_TEMPLATE_ARCHIVED_LISTING_TEMPLATES = 4;
        public const int SYS_FOLDER_LISTING_TEMPLATE_POTENTIAL_DUPLICATES = 5;
        public const int SYS_FOLDER_LISTING_TEMPLATE_WAITING_TO_UPLOAD = 6;
        public const int SYS_FOLDER_LISTING_TEMPLATE_SUBMITTED = 7;
        public const int SYS_FOLDER_LISTING_TEMPLATE_WORK_IN_PROGRESS = 8;
        public const int SYS_FOLDER_LISTING_TEMPLATE_ON_ITS_WAY_TO_EBAY = 9;
        public const int SYS_FOLDER_LISTING_TEMPLATE_WITHOUT_ANY_PICTURES = 10;
        public const int SYS_FOLDER_LISTING_TEMPLATE_SCHEDULED_BY_WL = 11;

        //System folders for sales
        public const long SYS_FOLDER_SL_ALL_SALES = 1L;
        /// <summary>
        /// Sales folder ids are long. The BY_AGE entries 1007 and 2001 each head a run of five age
        /// buckets (1008–1012 and 2002–2006), and 1006 is unused.
        /// </summary>
        public const long SYS_FOLDER_SL_ALL_UNARCHIVED_SALES = 1001L;
        public const long SYS_FOLDER_SL_ALL_ARCHIVED_SALES = 1002L;
        public const long SYS_FOLDER_SL_NOT_PAID_NOT_SHIPPED = 1003L;
        public const long SYS_FOLDER_SL_PAID_NOT_SHIPPED = 1004L;
        public const long SYS_FOLDER_SL_PAID_AND_SHIPPED = 1005L;
        public const long SYS_FOLDER_SL_NPNS_BY_AGE = 1007L;
        public const long SYS_FOLDER_SL_NPNS_BY_AGE_LT_WEEK = 1008L;
        public const long SYS_FOLDER_SL_NPNS_BY_AGE_BW_ONE_AND_TWO_WEEKS = 1009L;
        public const long SYS_FOLDER_SL_NPNS_BY_AGE_BW_TWO_AND_THREE_WEEKS = 1010L;
        public const long SYS_FOLDER_SL_NPNS_BY_AGE_BW_THREE_AND_FOUR_WEEKS = 1011L;
        public const long SYS_FOLDER_SL_NPNS_BY_AGE_MORE_THAN_FOUR_WEEKS = 1012L;
        public const long SYS_FOLDER_SL_PNS_BY_AGE = 2001L;
        public const long SYS_FOLDER_SL_PNS_BY_AGE_LT_WEEK = 2002L;
        public const long SYS_FOLDER_SL_PNS_BY_AGE_BW_ONE_AND_TWO_WEEKS = 2003L;
        public const long SYS_FOLDER_SL_PNS_BY_AGE_BW_TWO_AND_THREE_WEEKS = 2004L;
        public const long SYS_FOLDER_SL_PNS_BY_AGE_BW_THREE_AND_FOUR_WEEKS = 2005L;
        public const long SYS_FOLDER_SL_PNS_BY_AGE_MORE_THAN_FOUR_WEEKS = 2006L;

        //System folders for Shopify products
        public const int SYS_FOLDER_SHOPIFY_PRODUCTS_ALL_PRODUCTS = 1;
        /// <summary>
        /// Shopify product folders again start at 1, separate from the other folder schemes.
        /// </summary>
        public const int SYS_FOLDER_SHOPIFY_PRODUCTS_ALL_PRODUCTS_PUBLISHED = 2;
        public const int SYS_FOLDER_SHOPIFY_PRODUCTS_ALL_PRODUCTS_UNPUBLISHED = 3;

        public const int MaxRetryCountForQueueMessage = 5;
        public const int MaxListingsAllowedDuringTrial = 10;
        /// <summary>
        /// The standard OAuth 2.0 error code for a rejected authorization grant, such as an expired
        /// or revoked refresh token; a token endpoint returns it in its error field.
        /// </summary>
        public const string InvalidGrantError = "invalid_grant";

        /// <summary>
        /// HTML comment markers that bracket a logo block. The online and desktop pairs differ, so
        /// each block can be found by locating its own start and end markers and taking the text
        /// between them.
        /// </summary>
        public static readonly string StartLogoComment                                                    = "<!--Start:DordaNixOnlineLogo-->";
        public static readonly string EndLogoComment                                                      = "<!--End:DordaNixOnlineLogo-->";
        public const string WLCreatedByOnlineApp                                                          = "Created by: DordaNix Online App";
        public static readonly string StartLogoComment1                                                   = "<!--Start:DordaNixDesktopLogo-->";
        public static readonly string EndLogoComment1                                                     = "<!--End:DordaNixDesktopLogo-->";
        public const string WLCreatedByDesktopApp                                                         = "Created by: DordaNix Desktop App";

        /// <summary>
        /// A limit of 24 pictures per listing, independent of MAX_IMAGE_COUNT's 12.
        /// </summary>
        public const int MaxPicturesPerListing                                                            = 24;

        /// <summary>
        /// Twenty-two single-character strings, including the reserved URL delimiters '/', ':',
        /// '?', '#' and '@' and the '%' escape character. Because this is a public mutable List,
        /// any Add or Remove changes it for every caller in the process.
        /// </summary>
        public static List<string> UnsafeUrlCharacters                  = new List<string>()    { " ", "<", ">", "[", "]", "{", "}", "|", "\\",
                                                                                                                                    "^", "%", "&", "$", "+", ",", "/", ":", ";", "=", "?", "@", "#",
                };

        /// <summary>
        /// Internal and not readonly, so code in this assembly can reassign it, and every later
        /// reader sees the new value.
        /// </summary>
        internal static string ImageDirectorySuffix = "a";

        //eBay API versions
        public const string EBAY_API_VERSION = "1225";
        /// <summary>
        /// Kept as strings: the Trading and Shopping values are plain numbers, while the service
        /// versions are dotted triples.
        /// </summary>
        public const string EBAY_PRODUCT_SERVICE_VERSION = "1.4.0";
        public const string EBAY_PRODUCT_METADATA_SERVICE_VERSION = "1.6.0";
        public const string EBAY_SELLER_PROFILES_MGMT_SERVICE_VERSION = "1.0.0";
        public const string EBAY_SHOPPING_SERVICE_VERSION = "1157";
        public const string EBAY_BULK_DATA_EXCHANGE_SERVICE_VERSION = "1.5.0";
        public const string EBAY_FILE_TRANSFER_SERVICE_VERSION = "1.1.0";

        //eBay production endpoints
        public const string PROD_TRADING_API_ENDPOINT = "https://api.ebay.com/wsapi";
        /// <summary>
        /// Production and sandbox endpoints come in pairs with the same name after PROD_ or SBOX_,
        /// so switching environment swaps the prefix while the format placeholders stay the same.
        /// </summary>
        public const string PROD_EPS_URL = "https://msa-b1.ebay.com/ws/api.dll";
        public const string PROD_PRODUCT_SERVICE_ENDPOINT = "https://svcs.ebay.com/services/marketplacecatalog/ProductService/v1";
        public const string PROD_PRODUCT_METADATA_SERVICE_ENDPOINT = "https://svcs.ebay.com/services/marketplacecatalog/ProductMetadataService/v1";
        /// <summary>
        /// A composite format string: string.Format(PROD_SIGNIN_URL, ruName, sessionId) fills {0}
        /// and {1}. Values placed in a query string should be URL-encoded first.
        /// </summary>
        public const string PROD_SIGNIN_URL = "https://signin.ebay.com/ws/eBayISAPI.dll?SignIn&RuName={0}&SessID={1}";
        public const string PROD_SELLER_PROFILES_MGMT_SERVICE_ENDPOINT = "https://svcs.ebay.com/services/selling/v1/SellerProfilesManagementService";
        public const string PROD_SHOPPING_SERVICE_ENDPOINT = "https://open.api.ebay.com/shopping";
        public const string PROD_BULK_DATA_EXCHANGE_SERVICE_ENDPOINT = "https://webservices.ebay.com/BulkDataExchangeService";
        public const string PROD_FILE_XFER_SERVICE_ENDPOINT = "https://storage.ebay.com/FileTransferService";
        public const string PROD_ACCESS_TOKEN_ENDPOINT = "https://api.ebay.com/identity/v1/oauth2/token";
        /// <summary>
        /// {0} is the client id, {1} the redirect URI and {2} the scopes. ApiScopes joins scopes
        /// with spaces, which need percent-encoding before going into {2}.
        /// </summary>
        public const string PROD_AUTHORIZE_URL = "https://auth.ebay.com/oauth2/authorize?client_id={0}&redirect_uri={1}&response_type=code&scope={2}&prompt=login";

        //eBay sandbox endpoints
        public const string SBOX_TRADING_API_ENDPOINT = "https://api.sandbox.ebay.com/wsapi";
        public const string SBOX_EPS_URL = "https://api.sandbox.ebay.com/ws/api.dll";
        public const string SBOX_PRODUCT_SERVICE_ENDPOINT = "https://svcs.sandbox.ebay.com/services/marketplacecatalog/ProductService/v1";
        public const string SBOX_PRODUCT_METADATA_SERVICE_ENDPOINT = "https://svcs.sandbox.ebay.com/services/marketplacecatalog/ProductMetadataService/v1";
        public const string SBOX_SIGNIN_URL = "https://signin.sandbox.ebay.com/ws/eBayISAPI.dll?SignIn&RuName={0}&SessID={1}";
        public const string SBOX_SELLER_PROFILES_MGMT_SERVICE_ENDPOINT = "https://svcs.sandbox.ebay.com/services/selling/v1/SellerProfilesManagementService";
        public const string SBOX_SHOPPING_SERVICE_ENDPOINT = "https://open.api.sandbox.ebay.com/shopping";
        public const string SBOX_BULK_DATA_EXCHANGE_SERVICE_ENDPOINT = "https://webservices.sandbox.ebay.com/BulkDataExchangeService";
        public const string SBOX_FILE_XFER_SERVICE_ENDPOINT = "https://storage.sandbox.ebay.com/FileTransferService";
        public const string SBOX_ACCESS_TOKEN_ENDPOINT = "https://api.sandbox.ebay.com/identity/v1/oauth2/token";
        public const string SBOX_AUTHORIZE_URL = "https://auth.sandbox.ebay.com/oauth2/authorize?client_id={0}&redirect_uri={1}&response_type=code&scope={2}&prompt=login";

        //eBay request headers
        public const string CONTENT_TYPE = "CONTENT-TYPE";
        /// <summary>
        /// Header names are sent as these exact texts. HTTP header names compare
        /// case-insensitively, so CONTENT-TYPE matches Content-Type.
        /// </summary>
        public const string X_EBAY_SOA_GLOBAL_ID = "X-EBAY-SOA-GLOBAL-ID";
        public const string X_EBAY_SOA_MESSAGE_ENCODING = "X-EBAY-SOA-MESSAGE-ENCODING";
        public const string X_EBAY_SOA_MESSAGE_PROTOCOL = "X-EBAY-SOA-MESSAGE-PROTOCOL";
        public const string X_EBAY_SOA_SERVICE_NAME = "X-EBAY-SOA-SERVICE-NAME";
        public const string X_EBAY_SOA_OPERATION_NAME = "X-EBAY-SOA-OPERATION-NAME";
        public const string X_EBAY_SOA_SECURITY_APPNAME = "X_EBAY_SOA_SECURITY_APPNAME";
        public const string X_EBAY_SOA_REQUEST_DATA_FORMAT = "X-EBAY-SOA-REQUEST-DATA-FORMAT";
        public const string X_EBAY_SOA_RESPONSE_DATA_FORMAT = "X-EBAY-SOA-RESPONSE-DATA-FORMAT";
        public const string X_EBAY_SOA_SECURITY_TOKEN = "X-EBAY-SOA-SECURITY-TOKEN";
        public const string X_EBAY_SOA_SERVICE_VERSION = "X-EBAY-SOA-SERVICE-VERSION";
        public const string X_EBAY_API_IAF_TOKEN = "X-EBAY-API-IAF-TOKEN";
        public const string X_EBAY_SOA_SECURITY_IAFTOKEN = "X-EBAY-SOA-SECURITY-IAFTOKEN";
        public const string X_EBAY_API_APP_ID = "X-EBAY-API-APP-ID";
        public const string X_EBAY_API_REQUEST_ENCODING = "X-EBAY-API-REQUEST-ENCODING";
        public const string X_EBAY_API_RESPONSE_ENCODING = "X-EBAY-API-RESPONSE-ENCODING";

        /// <summary>
        /// Created on 7/22/21 with list from     https://developer.ebay.com/api-docs/developer/apps_overview.html#discover-api-scopes
        /// This is needed for limited user tokens, such as such as OAuth token generated using authorization code grant, as described here.
        /// https://developer.ebay.com/api-docs/static/oauth-scopes.html#commerce=types
        /// </summary>
        private static readonly List<string> listOfScopes = new List<string>()
        {
            "https://api.ebay.com/oauth/api_scope",
            "https://api.ebay.com/oauth/api_scope/sell.marketing",
            "https://api.ebay.com/oauth/api_scope/sell.inventory",
            "https://api.ebay.com/oauth/api_scope/sell.account",
            "https://api.ebay.com/oauth/api_scope/sell.fulfillment",
            "https://api.ebay.com/oauth/api_scope/sell.analytics.readonly",
            "https://api.ebay.com/oauth/api_scope/commerce.identity.readonly",
            "https://api.ebay.com/oauth/api_scope/sell.finances",
        };


        /// <summary>
        /// When refreshing a user access token by calling RefreshAPIAccessTokenUsingRefreshToken, the API used does not support all of the scopes in "apiScopes". 
        /// A subset of "apiScopes" (listed below) is supported in the said API. 
        /// So, for the purpose of refreshing access tokens where the user has an active refresh token, the following subset of "apiScopes" is used (instead of "apiScopes"). 
        /// </summary>
        private static readonly List<string> listOfScopes2 = new List<string>()
        {
            "https://api.ebay.com/oauth/api_scope",
            "https://api.ebay.com/oauth/api_scope/sell.account.readonly",
            "https://api.ebay.com/oauth/api_scope/sell.account"
        };

        internal const string ErrorCode_InvalidPageNumber = "340"; // invalid page number
        internal const string ErrorCode_SystemError = "10007"; // A system error has occurred. Please try again later.

        /// <summary>
        /// Compared as exact text. It holds characters such as '&amp;', '%', '#' and '+' that
        /// appear in UnsafeUrlCharacters, so it needs percent-encoding if sent in a URL.
        /// </summary>
        public const string DesktopClientId = "~!@#$%^&*()_+";

        /// <summary>
        /// For example, the prefix + "42" gives "DT-42".
        /// </summary>
        public const string StripeClientReferenceIdPrefixForDesktop = "DT-"; // Used when WL App on Desktop interacts with WL Server

        /// <summary>
        ///     DO NOT ADD MORE STATIC PROPERTIES TO THIS CLASS !!! THIS CLASS IS CHERISHED BY ALL AND IS CONSIDERED SACROSANCT !!!
        /// </summary>
        public static readonly HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromMinutes(5)}; // 5 mins 

        public const int DefaultMongoPort = 27017;

        /// <summary>
        /// Maps an old customer id to its replacement, so one lookup is one hop. TryGetValue
        /// handles ids with no entry, while the indexer throws KeyNotFoundException. Keys must be
        /// unique, because a duplicate key makes this initializer throw during type initialization.
        /// </summary>
        public static readonly Dictionary<string, string> mapOfNewCustomerIdByOldCustomerId = new Dictionary<string, string>()
        {
            { CustomerIdWLSupport1,                 CustomerIdWLSupport2 },

            //mapping old service user account (where having issue) to new  service user account 
            { "54475947", "64819274" },
            { "82573339", "55907119" },
            { "892258", "18387431" },
            { "8965794", "36078300" },
            { "25676682", "64578947" },
            { "45098701", "99651570" },
            { "46670146", "11008722" },
            { "50684855", "44795477" },
            { "49928091", "65048065" },
            { "55804982", "4615401" },
            { "69222629", "4482214" },
            { "85975239", "21800393" },
            { "89729375", "26574484" },
            { "95696383", "3077041" },
        };

        /// <summary>
        /// These private parts are exposed only through GetTenantId, GetClientId and
        /// GetClientSecret. Each getter joins its parts in an order that differs from their
        /// declaration, so a part must be edited by its name, not its position.
        /// </summary>
        private const string T1 = "00000000";
        private const string T2 = "000000000000";
        private const string T3 = "0000";
        private const string T4 = "0000";
        private const string T5 = "0000";
        private const string C1 = "00000000";
        private const string C2 = "0000";
        private const string C3 = "000000000000";
        private const string C4 = "0000";
        private const string C5 = "0000";
        private const string S1 = "<client-secret-part-3>";
        private const string S2 = "<client-secret-part-1>";
        private const string S3 = "<client-secret-part-2>";

        /// <summary>
        /// Ids held as digit strings and compared as text; they are not consecutive, running 27501
        /// to 27503 and then 40001.
        /// </summary>
        public const string IdOfProfessionalGrader = "27501";
        public const string IdOfGrade = "27502";
        public const string IdOfCertificationNumber = "27503";
        public const string IdOfCardCondition = "40001";

        /// <summary>
        /// A method rather than a const, so callers compile a call, not the value, and a change to
        /// the returned value takes effect without rebuilding them. It returns true on every call.
        /// </summary>
        public static bool IsFeatureShowFolderCountsEnabled() 
        {
            return true;
        }

        /// <summary>
        /// Builds a new dictionary and new lists on every call, so a caller may change its copy
        /// without affecting others, at the cost of an allocation per call. Keys use the default
        /// case-sensitive comparer: "Canada" yields ["CAD", "USD"], while "canada" or an unknown
        /// site makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, List<string>> GetCurrenciesBySite()
        {
            return new Dictionary<string, List<string>>()
            {
                { "Australia", new List<string>(){ "AUD"} },
                { "Austria", new List<string>() { "EUR"} },
                { "Belgium_Dutch", new List<string>() { "EUR"} },
                { "Belgium_French", new List<string>() { "EUR"} },
                { "Canada", new List<string>() { "CAD", "USD"} },
                { "CanadaFrench", new List<string>() { "CAD", "USD"} },
                { "eBayMotors", new List<string>() { "USD"} },
                { "France", new List<string>() { "EUR"} },
                { "Germany", new List<string>() { "EUR"} },
                { "HongKong", new List<string>() { "HKD"} },
                { "India", new List<string>() { "INR"} },
                { "Ireland", new List<string>() { "EUR"} },
                { "Italy", new List<string>() { "EUR"} },
                { "Malaysia", new List<string>() { "MYR"} },
                { "Netherlands", new List<string>() { "EUR"} },
                { "Philippines", new List<string>() { "PHP"} },
                { "Poland", new List<string>() { "PLN"} },
                { "Singapore", new List<string>() { "SGD"} },
                { "Spain", new List<string>() { "EUR"} },
                { "Switzerland", new List<string>() { "CHF"} },
                { "UK", new List<string>() { "GBP"} },
                { "US", new List<string>() { "USD"} }
            };
        }

        /// <summary>
        /// Recomputed on each read by joining the eight entries of listOfScopes with single spaces,
        /// giving seven separators; a space-separated list is the form the OAuth scope parameter
        /// takes.
        /// </summary>
        public static string ApiScopes => string.Join(" ", listOfScopes);

        /// <summary>
        /// Joins the three entries of listOfScopes2 the same way. One of them,
        /// sell.account.readonly, is not in listOfScopes, so this string is not contained in
        /// ApiScopes.
        /// </summary>
        public static string ApiScopes2 => string.Join(" ", listOfScopes2);

        /// <summary>
        /// Joins T1, T5, T4, T3 and T2 in that order with four hyphens, building a new string per
        /// call. The result has groups of 8, 4, 4, 4 and 12 characters, the text layout of a GUID,
        /// and reordering the operands changes the result even though no part changes.
        /// </summary>
        public static string GetTenantId()
        {
            return T1 + "-" + T5 + "-" + T4 + "-" + T3 + "-" + T2;
        }

        /// <summary>
        /// Joins C1, C5, C4, C2 and C3 with hyphens, again not in declared order. C3 is the
        /// twelve-character part, so it must stay last to keep the 8-4-4-4-12 layout.
        /// </summary>
        public static string GetClientId()
        {
            return C1 + "-" + C5 + "-" + C4 + "-" + C2 + "-" + C3;
        }

        /// <summary>
        /// Joins S2, S3 and S1 with '~' and then '.'. For example, parts "a", "b" and "c" for S2,
        /// S3 and S1 give "a~b.c".
        /// </summary>
        public static string GetClientSecret()
        {
            return S2 + "~" + S3 + "." + S1;
        }

        /// <summary>
        ///     This is useful from a troubleshooting/support perspective
        /// </summary>
        public static Dictionary<string, RunTimeEnvironmentEnum> CustomerIdsOfSupport = new Dictionary<string, RunTimeEnvironmentEnum>()
        {
            { CustomerIdWLSupport1, RunTimeEnvironmentEnum.Sandbox },
            { CustomerIdWLSupport2, RunTimeEnvironmentEnum.Sandbox },
            { "72139704", RunTimeEnvironmentEnum.Production }
        };
    }
}
