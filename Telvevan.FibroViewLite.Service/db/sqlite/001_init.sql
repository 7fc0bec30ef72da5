-- FibroViewLite schema for SQLite: the tables of Telvevan.Core.Data's entities that the service's routes use.
-- Each table's key comes first: the report query maps R.*, E.*, P.* by splitting at ID, ExamUID, ID.

CREATE TABLE exam (
    ExamUID TEXT NOT NULL PRIMARY KEY,
    ESUID TEXT,
    Source TEXT,
    Date TEXT,
    Timestamp TEXT,
    IsDeleted INTEGER,
    DeviceSerialNumber TEXT,
    DeviceModel TEXT,
    InstitutionName TEXT,
    ExamType INTEGER,
    ReportStatus INTEGER,
    Comments TEXT,
    PatientId TEXT,
    WorklistUid TEXT,
    Code TEXT,
    FirstName TEXT,
    LastName TEXT,
    Gender INTEGER,
    DateOfBirthValue INTEGER,
    Height INTEGER,
    Weight INTEGER,
    ContactNumber TEXT,
    Operator TEXT,
    ReferringPhysician TEXT,
    Indication TEXT,
    ApplyDept TEXT,
    ExamDept TEXT,
    BedCode TEXT,
    InPatientCode TEXT,
    OutPatientCode TEXT,
    NumberOfMeasureTotal INTEGER,
    NumberOfMeasureValid INTEGER,
    ProbeCalibrationStatus TEXT,
    StiffnessMedianValue INTEGER,
    StiffnessIQRValue INTEGER,
    ShearWaveSpeedMedian REAL,
    CAPMedian INTEGER,
    CAPIQR INTEGER,
    IsEnhancedAlgorithm INTEGER,
    EnhancedCapMean INTEGER,
    EnhancedCapSD INTEGER,
    EnhancedCapProgress INTEGER,
    HasBModeCaptured INTEGER,
    Ast INTEGER,
    AstDate TEXT,
    Fast REAL,
    FastDate TEXT,
    USImages TEXT
);
CREATE INDEX ix_exam_patient ON exam (PatientId);
CREATE INDEX ix_exam_date ON exam (Date);

CREATE TABLE fsconnect_patient (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    FirstName TEXT,
    LastName TEXT,
    Gender INTEGER,
    DateOfBirth TEXT,
    Height REAL,
    Weight REAL,
    Contact TEXT,
    Doctor TEXT,
    AeraCode TEXT,
    HospitalCardNo TEXT,
    CheckupPatientNo TEXT,
    ESCloudID TEXT,
    ESPass TEXT,
    DsPatientUid TEXT,
    DicomPatientUid TEXT,
    LongDataField TEXT,
    IsDeleted INTEGER,
    Ts TEXT
);
CREATE INDEX ix_patient_code ON fsconnect_patient (Code);

CREATE TABLE fsconnect_worklist (
    Uid TEXT NOT NULL PRIMARY KEY,
    PatientId INTEGER,
    ExamUid TEXT,
    Status INTEGER,
    Active INTEGER,
    IsArrived INTEGER,
    IsDeleted INTEGER,
    Ts TEXT,
    TimeBegin TEXT,
    TimeArrival TEXT,
    TimeEnd TEXT,
    TargetDevice TEXT,
    PatientType INTEGER,
    ExamTypeCode TEXT,
    ExamTypeName TEXT,
    ApplyDeptCode TEXT,
    ApplyDeptName TEXT,
    ApplyDocName TEXT,
    ApplyDocNo TEXT,
    OpDeptCode TEXT,
    OpDeptName TEXT,
    OperatorName TEXT,
    OperatorNo TEXT,
    BedNo TEXT,
    InPatientNo TEXT,
    OutPatientNo TEXT,
    CheckupPatientNo TEXT,
    CheckinNo TEXT,
    Comment TEXT,
    DataField1 TEXT,
    DataField2 TEXT,
    EmrMessageId TEXT,
    EsCloudWorklistId TEXT,
    MessageId TEXT,
    Indication TEXT,
    Origin TEXT,
    SendingApplication TEXT
);
CREATE INDEX ix_worklist_exam ON fsconnect_worklist (ExamUid);

CREATE TABLE fsconnect_report (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ExamId TEXT,
    PatientId TEXT,
    Format TEXT,
    Path TEXT,
    Status INTEGER,
    CreatedAt TEXT,
    IsDeleted INTEGER
);
CREATE INDEX ix_report_exam ON fsconnect_report (ExamId);

CREATE TABLE fsconnect_subject (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    StudyID INTEGER NOT NULL
);

CREATE TABLE fsconnect_role (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT NOT NULL UNIQUE,
    Name TEXT,
    CreateTime TEXT NOT NULL,
    UpdateTime TEXT NOT NULL
);

CREATE TABLE fsconnect_user (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Account TEXT NOT NULL UNIQUE,
    Name TEXT,
    Password TEXT NOT NULL,
    RoleCode TEXT,
    ExtendID TEXT,
    CreateTime TEXT NOT NULL,
    UpdateTime TEXT NOT NULL
);

-- The built-in roles, and the first account: admin, password "admin" (PasswordHash format).
INSERT INTO fsconnect_role (Code, Name, CreateTime, UpdateTime) VALUES
    ('administrator', 'Administrator', '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
    ('service', 'Service', '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
    ('operator', 'Operator', '2024-01-01 00:00:00', '2024-01-01 00:00:00');
INSERT INTO fsconnect_user (Account, Name, Password, RoleCode, ExtendID, CreateTime, UpdateTime) VALUES
    ('admin', 'Administrator', '10000:1f4qVgcPm4PgdrYsc3Tyyg==:rA74nqwl1lKDWBt08OioxoEVRnA=',
     'administrator', '', '2024-01-01 00:00:00', '2024-01-01 00:00:00');
