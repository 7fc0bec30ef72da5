-- FibroViewLite schema for MySQL/MariaDB: the tables of Telvevan.Core.Data's entities that the service's routes use.
-- Each table's key comes first: the report query maps R.*, E.*, P.* by splitting at ID, ExamUID, ID.

CREATE TABLE exam (
    ExamUID VARCHAR(128) NOT NULL PRIMARY KEY,
    ESUID VARCHAR(255),
    Source VARCHAR(255),
    Date DATETIME(6),
    Timestamp DATETIME(6),
    IsDeleted TINYINT(1),
    DeviceSerialNumber VARCHAR(255),
    DeviceModel VARCHAR(255),
    InstitutionName VARCHAR(255),
    ExamType INT,
    ReportStatus INT,
    Comments TEXT,
    PatientId VARCHAR(128),
    WorklistUid VARCHAR(255),
    Code VARCHAR(128),
    FirstName VARCHAR(255),
    LastName VARCHAR(255),
    Gender INT,
    DateOfBirthValue INT,
    Height INT,
    Weight INT,
    ContactNumber VARCHAR(255),
    Operator VARCHAR(255),
    ReferringPhysician VARCHAR(255),
    Indication TEXT,
    ApplyDept VARCHAR(255),
    ExamDept VARCHAR(255),
    BedCode VARCHAR(255),
    InPatientCode VARCHAR(255),
    OutPatientCode VARCHAR(255),
    NumberOfMeasureTotal INT,
    NumberOfMeasureValid INT,
    ProbeCalibrationStatus VARCHAR(255),
    StiffnessMedianValue INT,
    StiffnessIQRValue INT,
    ShearWaveSpeedMedian DOUBLE,
    CAPMedian INT,
    CAPIQR INT,
    IsEnhancedAlgorithm TINYINT(1),
    EnhancedCapMean INT,
    EnhancedCapSD INT,
    EnhancedCapProgress INT,
    HasBModeCaptured TINYINT(1),
    Ast INT,
    AstDate DATETIME(6),
    Fast DOUBLE,
    FastDate DATETIME(6),
    USImages TEXT
) DEFAULT CHARSET=utf8mb4;
CREATE INDEX ix_exam_patient ON exam (PatientId);
CREATE INDEX ix_exam_date ON exam (Date);

CREATE TABLE fsconnect_patient (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(128),
    FirstName VARCHAR(255),
    LastName VARCHAR(255),
    Gender INT,
    DateOfBirth DATETIME(6),
    Height DOUBLE,
    Weight DOUBLE,
    Contact VARCHAR(255),
    Doctor VARCHAR(255),
    AeraCode VARCHAR(255),
    HospitalCardNo VARCHAR(255),
    CheckupPatientNo VARCHAR(255),
    ESCloudID VARCHAR(255),
    ESPass VARCHAR(255),
    DsPatientUid VARCHAR(255),
    DicomPatientUid VARCHAR(255),
    LongDataField TEXT,
    IsDeleted TINYINT(1),
    Ts DATETIME(6)
) DEFAULT CHARSET=utf8mb4;
CREATE INDEX ix_patient_code ON fsconnect_patient (Code);

CREATE TABLE fsconnect_worklist (
    Uid VARCHAR(128) NOT NULL PRIMARY KEY,
    PatientId INT,
    ExamUid VARCHAR(128),
    Status INT,
    Active TINYINT(1),
    IsArrived TINYINT(1),
    IsDeleted TINYINT(1),
    Ts DATETIME(6),
    TimeBegin DATETIME(6),
    TimeArrival DATETIME(6),
    TimeEnd DATETIME(6),
    TargetDevice VARCHAR(255),
    PatientType INT,
    ExamTypeCode VARCHAR(255),
    ExamTypeName VARCHAR(255),
    ApplyDeptCode VARCHAR(255),
    ApplyDeptName VARCHAR(255),
    ApplyDocName VARCHAR(255),
    ApplyDocNo VARCHAR(255),
    OpDeptCode VARCHAR(255),
    OpDeptName VARCHAR(255),
    OperatorName VARCHAR(255),
    OperatorNo VARCHAR(255),
    BedNo VARCHAR(255),
    InPatientNo VARCHAR(255),
    OutPatientNo VARCHAR(255),
    CheckupPatientNo VARCHAR(255),
    CheckinNo VARCHAR(255),
    Comment TEXT,
    DataField1 VARCHAR(255),
    DataField2 VARCHAR(255),
    EmrMessageId VARCHAR(255),
    EsCloudWorklistId VARCHAR(255),
    MessageId VARCHAR(255),
    Indication TEXT,
    Origin VARCHAR(255),
    SendingApplication VARCHAR(255)
) DEFAULT CHARSET=utf8mb4;
CREATE INDEX ix_worklist_exam ON fsconnect_worklist (ExamUid);

CREATE TABLE fsconnect_report (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ExamId VARCHAR(128),
    PatientId VARCHAR(128),
    Format VARCHAR(255),
    Path VARCHAR(255),
    Status INT,
    CreatedAt DATETIME(6),
    IsDeleted TINYINT(1)
) DEFAULT CHARSET=utf8mb4;
CREATE INDEX ix_report_exam ON fsconnect_report (ExamId);

CREATE TABLE fsconnect_subject (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    StudyID INT NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE fsconnect_role (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(64) NOT NULL UNIQUE,
    Name VARCHAR(255),
    CreateTime DATETIME(6) NOT NULL,
    UpdateTime DATETIME(6) NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE fsconnect_user (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Account VARCHAR(64) NOT NULL UNIQUE,
    Name VARCHAR(255),
    Password TEXT NOT NULL,
    RoleCode VARCHAR(255),
    ExtendID VARCHAR(255),
    CreateTime DATETIME(6) NOT NULL,
    UpdateTime DATETIME(6) NOT NULL
) DEFAULT CHARSET=utf8mb4;

-- The built-in roles, and the first account: admin, password "admin" (PasswordHash format).
INSERT INTO fsconnect_role (Code, Name, CreateTime, UpdateTime) VALUES
    ('administrator', 'Administrator', '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
    ('service', 'Service', '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
    ('operator', 'Operator', '2024-01-01 00:00:00', '2024-01-01 00:00:00');
INSERT INTO fsconnect_user (Account, Name, Password, RoleCode, ExtendID, CreateTime, UpdateTime) VALUES
    ('admin', 'Administrator', '10000:1f4qVgcPm4PgdrYsc3Tyyg==:rA74nqwl1lKDWBt08OioxoEVRnA=',
     'administrator', '', '2024-01-01 00:00:00', '2024-01-01 00:00:00');
