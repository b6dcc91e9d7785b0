-- The vendor's MySQL database as MySqlDbManager reads and writes it: only the tables and columns its SQL
-- and its row and model reads name. The SQL names tables in mixed case (Customer, customer, RELEASES), so the
-- server runs with lower_case_table_names=1.
CREATE TABLE IF NOT EXISTS customer (
  CustomerId BIGINT NOT NULL PRIMARY KEY,
  FirstName VARCHAR(100),
  MiddleInitial VARCHAR(10),
  LastName VARCHAR(100),
  EmailAddress VARCHAR(255),
  CompanyName VARCHAR(255),
  TelephoneNumber VARCHAR(50),
  UserId VARCHAR(255),
  Password VARCHAR(255),
  SALT VARCHAR(255),
  DateCreated DATETIME,
  DateModified DATETIME,
  Status INT,
  IsGrantedFreeSubsForLife TINYINT(1),
  BillingStartDate DATETIME,
  ParticipatesInEmailMktg TINYINT(1),
  isUseTrialWithoutPayPalGranted TINYINT(1),
  StopFlagging TINYINT(1),
  MinElapseTimeBetweenFlaggingInSecs INT,
  IsInsertionOfWLLogoPermitted TINYINT(1),
  BillingMethod INT NOT NULL DEFAULT 3,
  SubscriptionLevel VARCHAR(50),
  SubscriptionLevelSetOnDate DATETIME,
  WLVersion VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS releases (
  ReleaseDate DATETIME NOT NULL,
  MajorVersion SMALLINT NOT NULL,
  MinorVersion SMALLINT NOT NULL,
  BuildVersion SMALLINT NOT NULL
);

CREATE TABLE IF NOT EXISTS clientsettings (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS paypalsubscriptiondata (
  subscr_id VARCHAR(100) NOT NULL PRIMARY KEY,
  CustomerId BIGINT,
  payer_email VARCHAR(255),
  item_number VARCHAR(50),
  Amount3 DECIMAL(10,2),
  DateOfSubscription DATETIME,
  Status VARCHAR(50),
  DateCancelled DATETIME
);

CREATE TABLE IF NOT EXISTS stripesubscriptiondata (
  id VARCHAR(100) NOT NULL PRIMARY KEY,
  CustomerId BIGINT,
  Plan VARCHAR(50),
  Status VARCHAR(50),
  Created DATETIME,
  `Interval` VARCHAR(20),
  Interval_Count INT
);

CREATE TABLE IF NOT EXISTS paymentsreceived (
  txn_id VARCHAR(100) NOT NULL,
  Payment_status VARCHAR(50) NOT NULL,
  CustomerId BIGINT,
  Payment_Date DATETIME,
  PRIMARY KEY (txn_id, Payment_status)
);
