-- Stands in for SQL Server's point-of-sale sample data on the test/dev machine: SQLite SQL run by
-- SqlServerStandIn at start. A line "-- database: NAME" switches the target file (NAME.db in the data folder).
-- Declared types decide the TDS types sent back (INT, BIGINT/INTEGER, DECIMAL(p,s), VARCHAR, DATETIME, ...).
-- PdvPlu_Vec / PdvPrm_VecPdv are flag strings of '0' (hex(zeroblob(n)) gives 2n zeros); PLU flag 4 = online
-- inventory, 5 = sold out. PLU codes: length 1 supercategory, 2 category, 3 subcategory, 5 product; '9…' excluded.

-- database: BDPdv
DROP VIEW IF EXISTS vwEmp;
DROP VIEW IF EXISTS vwPlu;
DROP TABLE IF EXISTS PdvPlu;
DROP TABLE IF EXISTS PdvEmp;
DROP TABLE IF EXISTS PdvIva;
DROP TABLE IF EXISTS PdvTpo;
DROP TABLE IF EXISTS PdvPrm;
DROP TABLE IF EXISTS PdvImp;
DROP TABLE IF EXISTS PdvPos;

CREATE TABLE PdvPlu (
    PdvPlu_Cve VARCHAR(10) PRIMARY KEY, PdvPlu_NomL VARCHAR(60), PdvPlu_NomC VARCHAR(20),
    PdvPlu_Pre1 DECIMAL(18,4) DEFAULT 0, PdvPlu_Pre2 DECIMAL(18,4) DEFAULT 0, PdvPlu_Pre3 DECIMAL(18,4) DEFAULT 0, PdvPlu_Pre4 DECIMAL(18,4) DEFAULT 0,
    PdvPlu_Pre5 DECIMAL(18,4) DEFAULT 0, PdvPlu_Pre6 DECIMAL(18,4) DEFAULT 0, PdvPlu_Pre7 DECIMAL(18,4) DEFAULT 0, PdvPlu_Pre8 DECIMAL(18,4) DEFAULT 0,
    PdvPlu_Pre9 DECIMAL(18,4) DEFAULT 0, PdvPlu_Tab VARCHAR(5), PdvPlu_Mod CHAR(1), PdvPlu_Vec VARCHAR(200), PdvPlu_Inv INT,
    PdvPlu_TabIva VARCHAR(2),
    PdvPlu_Prk1 DECIMAL(18,4), PdvPlu_Prk2 DECIMAL(18,4), PdvPlu_Prk3 DECIMAL(18,4), PdvPlu_Prk4 DECIMAL(18,4),
    PdvPlu_Prk5 DECIMAL(18,4), PdvPlu_Prk6 DECIMAL(18,4), PdvPlu_Prk7 DECIMAL(18,4), PdvPlu_Prk8 DECIMAL(18,4),
    PdvPlu_Prk9 DECIMAL(18,4), PdvPlu_Img VARCHAR(60), PdvPlu_CanPlu VARCHAR(10), PdvPlu_TxtPlu VARCHAR(100));

INSERT INTO PdvPlu (PdvPlu_Cve, PdvPlu_NomL, PdvPlu_NomC, PdvPlu_Pre1, PdvPlu_Pre2, PdvPlu_Tab, PdvPlu_Mod, PdvPlu_Vec, PdvPlu_Inv, PdvPlu_TabIva, PdvPlu_CanPlu, PdvPlu_TxtPlu) VALUES
    ('1',     'ALIMENTOS',           'ALIMENTOS',   0,     0,     '',    '0', hex(zeroblob(100)), 0,  '1', '1', ''),
    ('11',    'TACOS',               'TACOS',       0,     0,     '',    '0', hex(zeroblob(100)), 0,  '1', '1', ''),
    ('111',   'TACOS DE RES',        'TACOS RES',   0,     0,     '',    '0', hex(zeroblob(100)), 0,  '1', '1', ''),
    ('11101', 'TACO DE BISTEC',      'T BISTEC',    25.50, 27.00, '001', '0', '0001' || substr(hex(zeroblob(100)), 5), 20, '1', '1', 'Con cebolla'),
    ('11102', 'TACO AL PASTOR',      'T PASTOR',    22.00, 23.50, '',    '0', '00011' || substr(hex(zeroblob(100)), 6), 0,  '1', '1', ''),
    ('11103', 'EXTRA QUESO',         'X QUESO',     8.00,  8.00,  '',    '1', hex(zeroblob(100)), 0,  '1', '1', ''),
    ('2',     'BEBIDAS',             'BEBIDAS',     0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    ('21',    'REFRESCOS',           'REFRESCOS',   0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    ('211',   'REFRESCOS DE LATA',   'REF LATA',    0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    ('21101', 'REFRESCO COLA 355ML', 'COLA',        18.00, 18.00, '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    ('90001', 'EFECTIVO',            'EFECTIVO',    0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    ('90002', 'TARJETA',             'TARJETA',     0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    -- Payment PLUs: '9' + the payment number (1 cash, 2 card), as the sale insert adds them up into PdvCta_91..99.
    ('91001', 'PAGO EFECTIVO',       'EFECTIVO',    0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    ('92001', 'PAGO TARJETA DEBITO', 'DEBITO',      0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', ''),
    ('92201', 'PAGO TARJETA CREDITO','CREDITO',     0,     0,     '',    '0', hex(zeroblob(100)), 0,  '2', '1', '');

CREATE TABLE PdvEmp (
    PdvEmp_Cve VARCHAR(10) PRIMARY KEY, PdvEmp_NomL VARCHAR(60), PdvEmp_NomC VARCHAR(20), PdvEmp_Aut VARCHAR(10),
    PdvEmp_Cla VARCHAR(2), PdvEmp_Psw VARCHAR(20), PdvEmp_Email VARCHAR(80), PdvEmp_Sta CHAR(1), PdvEmp_Tur CHAR(1),
    PdvEmp_Vec VARCHAR(100), PdvEmp_VecEmpPos VARCHAR(100), PdvEmp_MaxCta INT, pdvemp_deviceid VARCHAR(255));

INSERT INTO PdvEmp VALUES
    ('1070', 'JUAN PEREZ',   'JUAN',  '1', '8', '1234', 'juan@example.com',  '1', '1', hex(zeroblob(50)), hex(zeroblob(50)), 10, NULL),
    ('1071', 'MARIA LOPEZ',  'MARIA', '2', '3', '5678', 'maria@example.com', '1', '1', hex(zeroblob(50)), hex(zeroblob(50)), 10, NULL),
    ('1072', 'PEDRO GOMEZ',  'PEDRO', '1', '8', '0000', '',                  '0', '0', hex(zeroblob(50)), hex(zeroblob(50)), 5,  NULL);

CREATE VIEW vwEmp AS
SELECT PdvEmp_Cve AS aCve, PdvEmp_NomL AS aNomL, PdvEmp_NomC AS aNomC, PdvEmp_Aut AS aAut, PdvEmp_Psw AS aPsw,
       PdvEmp_Email AS aEmail, PdvEmp_Sta AS aSta, PdvEmp_Tur AS aTur, PdvEmp_Vec AS aVec,
       PdvEmp_VecEmpPos AS aVecEmpPos, PdvEmp_MaxCta AS aMaxCta
FROM PdvEmp;

CREATE VIEW vwPlu AS
SELECT PdvPlu_Cve AS aCve, PdvPlu_NomL AS aNomL, PdvPlu_NomC AS aNomC, PdvPlu_Tab AS aTab, PdvPlu_Mod AS aMod,
       PdvPlu_Pre1 AS aPre1, PdvPlu_Pre2 AS aPre2, PdvPlu_Pre3 AS aPre3, PdvPlu_Pre4 AS aPre4, PdvPlu_Pre5 AS aPre5,
       PdvPlu_Pre6 AS aPre6, PdvPlu_Pre7 AS aPre7, PdvPlu_Pre8 AS aPre8, PdvPlu_Pre9 AS aPre9, LEN(PdvPlu_Cve) AS aLen,
       PdvPlu_Vec AS aVec, PdvPlu_Inv AS aInv, PdvPlu_TabIva AS aTabIva, PdvPlu_Img AS aImg, PdvPlu_CanPlu AS aCan,
       PdvPlu_TxtPlu AS aTxtPlu
FROM PdvPlu ORDER BY aCve;

CREATE TABLE PdvIva (PdvIva_Cve VARCHAR(2) PRIMARY KEY, PdvIva_Porc DECIMAL(18,2));
INSERT INTO PdvIva VALUES ('1', 16.00), ('2', 8.00), ('3', 0.00);

CREATE TABLE PdvTpo (PdvTpo_Cve INT PRIMARY KEY, PdvTpo_Des VARCHAR(40), PdvTpo_Tab INT);
INSERT INTO PdvTpo VALUES (1, 'COMEDOR', 1), (2, 'PARA LLEVAR', 2), (3, 'A DOMICILIO', NULL);

CREATE TABLE PdvPrm (
    PdvPrm_Cve VARCHAR(4) PRIMARY KEY, PdvPrm_FecVta DATETIME, PdvPrm_HorCie VARCHAR(5), PdvPrm_Iva DECIMAL(18,2),
    PdvPrm_Tca DECIMAL(18,4), PdvPrm_VecPdv VARCHAR(250), pdvprm_svrpdvc VARCHAR(80));
INSERT INTO PdvPrm VALUES ('0001', date('now', 'localtime'), '06:00', 16.00, 1.0000, hex(zeroblob(125)), NULL);

CREATE TABLE PdvImp (
    PdvImp_Cve INT PRIMARY KEY, PdvImp_Des VARCHAR(40), PdvImp_Fmt INT, PdvImp_Min INT, PdvImp_Rec VARCHAR(120),
    PdvImp_TipImp INT, PdvImp_Vec VARCHAR(50));
INSERT INTO PdvImp VALUES
    (1, 'COCINA', 2, 10, 'C:\Sonidos\campana.wav', 1, '000011' || substr(hex(zeroblob(25)), 7)),
    (2, 'BARRA',  0, 5,  '',                       1, hex(zeroblob(25))),
    (3, 'CAJA',   0, 0,  'EPSON',                  0, hex(zeroblob(25)));

CREATE TABLE PdvPos (
    PdvPos_Cve VARCHAR(2) PRIMARY KEY, PdvPos_Des VARCHAR(40), PdvPos_Tip INT, PdvPos_Imp INT, PdvPos_Caj VARCHAR(10),
    PdvPos_Loc VARCHAR(2));
INSERT INTO PdvPos VALUES ('01', 'TERMINAL 01', 1, 3, '1071', '1'), ('02', 'TERMINAL 02', 1, 3, '1071', '2');

-- database: BDOrders_Pdv
-- Orders database: order types and the queue of local (web) orders; orderstatus 0 queued, 1 accepted, 2 rejected.
DROP TABLE IF EXISTS ordertype;
DROP TABLE IF EXISTS localorders;

CREATE TABLE ordertype (id INT PRIMARY KEY, description VARCHAR(60));
INSERT INTO ordertype VALUES (1, 'ORDEN WEB ONLINE'), (2, 'ORDEN WEB LOCAL'), (3, 'ORDEN WEB EN SITIO');

CREATE TABLE localorders (
    id INTEGER PRIMARY KEY AUTOINCREMENT, production BIT, [order] VARCHAR(40), requestid VARCHAR(60), total DECIMAL(18,4),
    clientid VARCHAR(20), [server] VARCHAR(10), requestdate DATETIME DEFAULT CURRENT_TIMESTAMP, orderstatus INT DEFAULT 0,
    accepteddate DATETIME, requestbody VARCHAR(2147483647), newrequestbody VARCHAR(2147483647));
INSERT INTO localorders ([production], [order], total, [server], requestdate, orderstatus, accepteddate, requestbody) VALUES
    (1, 'W-100', 51.00, '1070', '2026-01-10 13:00:00', 1, '2026-01-10 13:05:00', '{"Order":"W-100"}'),
    (1, 'W-101', 18.00, '1070', '2026-01-10 13:10:00', 0, NULL, '{"Order":"W-101"}'),
    (1, 'W-102', 22.00, '1071', '2026-01-10 13:20:00', 2, '2026-01-10 13:21:00', '{"Order":"W-102"}');

-- database: BDPdv_Ventas
-- Sales database the PDV uploads into: daily totals (columns named <table>_<field>) and the hash of each uploaded table.
DROP TABLE IF EXISTS salestotals;
DROP TABLE IF EXISTS datahashes;

CREATE TABLE salestotals (
    salestotals_fechaventa DATETIME, salestotals_status INT, salestotals_uploaddate DATETIME DEFAULT CURRENT_TIMESTAMP,
    salestotals_now INT, salestotals_dayofweek INT, salestotals_subtotal DECIMAL(18,4), salestotals_tax DECIMAL(18,4),
    salestotals_totalsales DECIMAL(18,4), salestotals_ieps DECIMAL(18,4), salestotals_pluscount DECIMAL(18,4),
    salestotals_personscount INT, salestotals_firstorder DATETIME, salestotals_lastorder DATETIME);

CREATE TABLE datahashes (
    client INT NOT NULL, site INT NOT NULL, salesdate DATE NOT NULL, tablename VARCHAR(64) NOT NULL, hash VARCHAR(64) NOT NULL,
    hashtime FLOAT, [rowcount] INT, databytesize BIGINT, updatetime DATETIME2 NOT NULL, syncstatus SMALLINT DEFAULT 0,
    PRIMARY KEY (client, site, salesdate, tablename));

-- database: Hangfire
-- Hangfire.SqlServer storage: the tables of its install script (schema 9), which is procedural T-SQL and not run here;
-- Set and Hash ignore duplicate keys (IGNORE_DUP_KEY there).
CREATE TABLE IF NOT EXISTS [Schema] (Version INT PRIMARY KEY);
INSERT OR IGNORE INTO [Schema] VALUES (9);
CREATE TABLE IF NOT EXISTS Job (Id INTEGER PRIMARY KEY AUTOINCREMENT, StateId BIGINT, StateName VARCHAR(20), InvocationData VARCHAR(2147483647),
    Arguments VARCHAR(2147483647), CreatedAt DATETIME, ExpireAt DATETIME);
CREATE TABLE IF NOT EXISTS State (Id INTEGER PRIMARY KEY AUTOINCREMENT, JobId BIGINT, Name VARCHAR(20), Reason VARCHAR(100), CreatedAt DATETIME,
    Data VARCHAR(2147483647));
CREATE TABLE IF NOT EXISTS JobParameter (JobId BIGINT, Name VARCHAR(40), Value VARCHAR(2147483647), PRIMARY KEY (JobId, Name));
CREATE TABLE IF NOT EXISTS JobQueue (Id INTEGER PRIMARY KEY AUTOINCREMENT, JobId BIGINT, Queue VARCHAR(50), FetchedAt DATETIME);
CREATE TABLE IF NOT EXISTS Server (Id VARCHAR(200) PRIMARY KEY, Data VARCHAR(2147483647), LastHeartbeat DATETIME);
CREATE TABLE IF NOT EXISTS List (Id INTEGER PRIMARY KEY AUTOINCREMENT, [Key] VARCHAR(100), Value VARCHAR(2147483647), ExpireAt DATETIME);
CREATE TABLE IF NOT EXISTS [Set] ([Key] VARCHAR(100), Score FLOAT, Value VARCHAR(256), ExpireAt DATETIME, PRIMARY KEY ([Key], Value) ON CONFLICT IGNORE);
CREATE TABLE IF NOT EXISTS Counter (Id INTEGER PRIMARY KEY AUTOINCREMENT, [Key] VARCHAR(100), Value INT, ExpireAt DATETIME);
CREATE TABLE IF NOT EXISTS AggregatedCounter ([Key] VARCHAR(100) PRIMARY KEY, Value BIGINT, ExpireAt DATETIME);
CREATE TABLE IF NOT EXISTS Hash ([Key] VARCHAR(100), Field VARCHAR(100), Value VARCHAR(2147483647), ExpireAt DATETIME2, PRIMARY KEY ([Key], Field) ON CONFLICT IGNORE);

-- database: BDPdv
-- KDS: orders sent to the kitchen displays (PdvCmc), their items (PdvCmx) and the item statuses (PdvCmxX); PdvCmc_Sta 0 pending.
DROP TABLE IF EXISTS PdvCmc;
DROP TABLE IF EXISTS PdvCmx;
DROP TABLE IF EXISTS PdvCmxX;

CREATE TABLE PdvCmc (
    PdvCmc_Cve INT PRIMARY KEY, PdvCmc_Cta VARCHAR(20), PdvCmc_Pos VARCHAR(2), PdvCmc_Imp VARCHAR(4), PdvCmc_Fec DATETIME,
    PdvCmc_FecBor DATETIME, PdvCmc_Sta INT, PdvCmc_Hor VARCHAR(8), PdvCmc_Tip INT, PdvCmc_Son1 INT, PdvCmc_Arc1 VARCHAR(120),
    PdvCmc_Emp VARCHAR(10), PdvCmc_NomC VARCHAR(20));
INSERT INTO PdvCmc VALUES
    (1, '15', '01', '1', '2026-01-10 13:00:00', NULL, 0, '13:00', 1, 1, 'C:\Sonidos\campana.wav', '1070', 'JUAN'),
    (2, '16', '01', '1', '2026-01-10 13:05:00', NULL, 0, '13:05', 2, 0, 'C:\Sonidos\campana.wav', '1071', 'MARIA');

CREATE TABLE PdvCmx (PdvCmx_Cve INT, PdvCmx_Con INT PRIMARY KEY, PdvCmx_Plu VARCHAR(10), PdvCmx_NomL VARCHAR(60), PdvCmx_Can DECIMAL(18,4));
INSERT INTO PdvCmx VALUES
    (1, 11, '11101', 'TACO DE BISTEC', 2), (1, 12, '11103', 'EXTRA QUESO', 1), (2, 21, '21101', 'REFRESCO COLA 355ML', 1);

CREATE TABLE PdvCmxX (
    PdvCmxX_Con INT NOT NULL, PdvCmxX_Sta INT NULL, PdvCmxX_NumKds VARCHAR(10) NULL, PdvCmxX_BumpCreatedOn DATETIME NULL,
    PdvCmxX_BumpLastUpdateOn DATETIME NULL, PdvCmxX_PluSalesDate DATETIME NULL);

-- database: BDPdv
-- Sales the order insert (004 Orders.InsertOrder) writes: the account (PdvCta, identity PdvCta_Con), its lines (PdvCdx) and payments (PdvPag).
DROP TABLE IF EXISTS PdvCta;
DROP TABLE IF EXISTS PdvCdx;
DROP TABLE IF EXISTS PdvPag;

CREATE TABLE PdvCta (PdvCta_Con INTEGER PRIMARY KEY AUTOINCREMENT, PdvCta_Hor, PdvCta_Fec DATETIME, PdvCta_Pos, PdvCta_Cta, PdvCta_Per, PdvCta_Not,
    PdvCta_Abr, PdvCta_Cla, PdvCta_Cli, PdvCta_Sub DECIMAL(18,4), PdvCta_Iva DECIMAL(18,4), PdvCta_Cre, PdvCta_Cam, PdvCta_Fol, PdvCta_Loc, PdvCta_Sta,
    PdvCta_Env, PdvCta_NomCta, PdvCta_NumImp, PdvCta_TipVxt, PdvCta_StaAbi, PdvCta_Pro, PdvCta_91, PdvCta_92, PdvCta_93, PdvCta_94, PdvCta_95,
    PdvCta_96, PdvCta_97, PdvCta_98, PdvCta_99, PdvCta_Dia, PdvCta_Tip, PdvCta_Hom, PdvCta_Fwd, PdvCta_Nota, PdvCta_StaEsEfe, PdvCta_SubCalc,
    PdvCta_IvaCalc, PdvCta_StaWeb, PdvCta_IepsCalc, PdvCta_DscCalc, PdvCta_Caj, PdvCta_Hrc, PdvCta_FolTxt);
CREATE TABLE PdvCdx (PdvCdx_Cve INTEGER PRIMARY KEY AUTOINCREMENT, PdvCdx_Ptr INT, PdvCdx_Hor, PdvCdx_Fec DATETIME, PdvCdx_Pos, PdvCdx_Cta, PdvCdx_Not, PdvCdx_StaEnv, PdvCdx_Can DECIMAL(18,4),
    PdvCdx_Uni DECIMAL(18,4), PdvCdx_Sub DECIMAL(18,4), PdvCdx_Vod, PdvCdx_GteCanc, PdvCdx_HorCanc, PdvCdx_Plu VARCHAR(10), PdvCdx_Iva DECIMAL(18,4),
    PdvCdx_Abr, PdvCdx_Ord, PdvCdx_Loc, PdvCdx_Mca, Pdvcdx_Reo, PdvCdx_NomL, PdvCdx_NomC, PdvCdx_VodImp, PdvCdx_StaAbi, PdvCdx_Fwd, PdvCdx_Bono,
    PdvCdx_StaCort, PdvCdx_TabIva, PdvCdx_SubCalc, PdvCdx_IvaCalc, PdvCdx_DscCalc, PdvCdx_DscPlu, PdvCdx_AutDsc, PdvCdx_IepsCalc);
CREATE TABLE PdvPag (PdvPag_Ptr INT, PdvPag_Hor, PdvPag_Fec DATETIME, PdvPag_Pos, PdvPag_Cta, PdvPag_Not, PdvPag_StaEnv, PdvPag_Abr, PdvPag_Ord,
    PdvPag_Loc, PdvPag_Plu VARCHAR(10), PdvPag_NomL, PdvPag_NomC, PdvPag_Imp DECIMAL(18,4), PdvPag_Pro, PdvPag_Tca, PdvPag_Nota, PdvPag_Ext);

-- The sale's client (MERGE of an online order), kitchen tickets (PdvCtaTab header, PdvCdxTab lines), the PDV's schema
-- version (46 '1' flags: the IEPS columns are written) and the modifiers (PdvMca) a voided line names.
DROP TABLE IF EXISTS PdvCli;
DROP TABLE IF EXISTS PdvCtaTab;
DROP TABLE IF EXISTS PdvCdxTab;
DROP TABLE IF EXISTS PdvVersion;
DROP TABLE IF EXISTS PdvMca;
CREATE TABLE PdvCli (PdvCli_Cve CHAR(12) PRIMARY KEY, PdvCli_Nom VARCHAR(60), PdvCli_Dom VARCHAR(60), PdvCli_Col VARCHAR(60), PdvCli_Ciu VARCHAR(60),
    PdvCli_Cp VARCHAR(10), PdvCli_Email VARCHAR(80), PdvCli_Tel VARCHAR(20), PdvCli_Cel VARCHAR(20), PdvCli_Vec VARCHAR(100), PdvCli_FecAlt DATETIME,
    PdvCli_Lin1 VARCHAR(60), PdvCli_Lin2 VARCHAR(60), PdvCli_Lin3 VARCHAR(60), PdvCli_Lin4 VARCHAR(60), PdvCli_StaCre VARCHAR(1),
    PdvCli_MaxCreDia DECIMAL(18,4), PdvCli_MaxCreMes DECIMAL(18,4), PdvCli_MaxCreAno DECIMAL(18,4));
CREATE TABLE PdvCtaTab (PdvCtaTab_Con INTEGER PRIMARY KEY AUTOINCREMENT, PdvCtaTab_Cve INT, PdvCtaTab_Cta VARCHAR(20), PdvCtaTab_Emp VARCHAR(10),
    PdvCtaTab_Per VARCHAR(4), PdvCtaTab_Not VARCHAR(4), PdvCtaTab_Pos VARCHAR(2), PdvCtaTab_Tip VARCHAR(4), PdvCtaTab_Sta VARCHAR(1),
    PdvCtaTab_Cli VARCHAR(20), PdvCtaTab_Vta VARCHAR(4));
CREATE TABLE PdvCdxTab (PdvCdxTab_Cve INT, PdvCdxTab_Plu VARCHAR(10), PdvCdxTab_Can VARCHAR(10), PdvCdxTab_NomL VARCHAR(60), PdvCdxTab_Vod VARCHAR(1),
    PdvCdxTab_Not VARCHAR(4));
CREATE TABLE PdvVersion (PdvVersion_Vector VARCHAR(100));
INSERT INTO PdvVersion VALUES ('1111111111111111111111111111111111111111111111' || substr(hex(zeroblob(27)), 1, 54));
CREATE TABLE PdvMca (PdvMca_Cve VARCHAR(10) PRIMARY KEY, PdvMca_Des VARCHAR(60));
INSERT INTO PdvMca VALUES ('1', 'ERROR DE CAPTURA'), ('2', 'CLIENTE CANCELO');

-- The PDV's folio procedures, on a counter table of this stand-in: sale folio (sp_FolioSat), account (sp_FolioCta),
-- kitchen ticket (sp_FolioCmd).
DROP TABLE IF EXISTS standin_folios;
CREATE TABLE standin_folios (folio VARCHAR(10) PRIMARY KEY, value INT);
INSERT INTO standin_folios VALUES ('sat', 0), ('cta', 0), ('cmd', 0);
-- procedure: sp_FolioSat
UPDATE standin_folios SET value = value + 1 WHERE folio = 'sat' RETURNING value;
-- procedure: sp_FolioCta
UPDATE standin_folios SET value = value + 1 WHERE folio = 'cta' RETURNING value;
-- procedure: sp_FolioCmd
UPDATE standin_folios SET value = value + 1 WHERE folio = 'cmd' RETURNING value;

-- database: BDPdv_Ventas
-- Uploaded sales: one day of totals and the accounts (pdvcta) of that day with their lines (pdvcdx) and payments (pdvpag),
-- as the upload stores them; folio 1003 is missing and 1002 came twice.
DROP TABLE IF EXISTS pdvcta;
DROP TABLE IF EXISTS pdvcdx;
DROP TABLE IF EXISTS pdvpag;
DROP VIEW IF EXISTS vwCdxFecVta;
CREATE TABLE pdvcta (
    pdvcta_fol BIGINT, pdvcta_con INT, pdvcta_cta VARCHAR(20), pdvcta_fec DATETIME, pdvcta_foltxt VARCHAR(20), pdvcta_staabi INT, pdvcta_tpo VARCHAR(4),
    pdvcta_loc VARCHAR(2), pdvcta_pos VARCHAR(2), pdvcta_abr VARCHAR(10), pdvcta_caj VARCHAR(10), pdvcta_tip VARCHAR(4), pdvcta_cli VARCHAR(20),
    pdvcta_sub DECIMAL(18,4), pdvcta_iva DECIMAL(18,4), pdvcta_cam DECIMAL(18,4) DEFAULT 0, pdvcta_pro DECIMAL(18,4) DEFAULT 0,
    pdvcta_p91 DECIMAL(18,4) DEFAULT 0, pdvcta_p92 DECIMAL(18,4) DEFAULT 0, pdvcta_p93 DECIMAL(18,4) DEFAULT 0, pdvcta_p94 DECIMAL(18,4) DEFAULT 0,
    pdvcta_p95 DECIMAL(18,4) DEFAULT 0, pdvcta_p96 DECIMAL(18,4) DEFAULT 0, pdvcta_p97 DECIMAL(18,4) DEFAULT 0, pdvcta_p98 DECIMAL(18,4) DEFAULT 0,
    pdvcta_p99 DECIMAL(18,4) DEFAULT 0, pdvcta_subcalc DECIMAL(18,4), pdvcta_ivacalc DECIMAL(18,4), pdvcta_dsccalc DECIMAL(18,4), pdvcta_iepscalc DECIMAL(18,4),
    pdvcta_fechaventa DATETIME, pdvcta_status INT, pdvcta_now INT, pdvcta_dayofweek INT, pdvcta_uploaddate DATETIME DEFAULT CURRENT_TIMESTAMP);
INSERT INTO pdvcta (pdvcta_fol, pdvcta_con, pdvcta_cta, pdvcta_fec, pdvcta_foltxt, pdvcta_staabi, pdvcta_tpo, pdvcta_loc, pdvcta_pos, pdvcta_abr, pdvcta_caj,
    pdvcta_tip, pdvcta_cli, pdvcta_sub, pdvcta_iva, pdvcta_p91, pdvcta_p92, pdvcta_dsccalc, pdvcta_iepscalc, pdvcta_fechaventa, pdvcta_status, pdvcta_now, pdvcta_dayofweek) VALUES
    (1001, 1, '11', '2026-01-10 13:00:00', 'A1001', 0, '1', '1', '01', '1070', '1071', '1', '', 500, 80, 580, 0, 0, 0, '2026-01-10', 1, 0, 6),
    (1002, 2, '12', '2026-01-10 14:00:00', 'A1002', 0, '2', '1', '01', '1070', '1071', '2', '', 1000, 160, 0, 1160, 0, 0, '2026-01-10', 1, 0, 6),
    (1004, 4, '14', '2026-01-10 15:00:00', 'A1004', 0, '1', '1', '01', '1071', '1071', '1', '', 100, 16, 116, 0, 0, 0, '2026-01-10', 1, 0, 6),
    (1002, 5, '12', '2026-01-10 14:00:00', 'A1002', 0, '2', '1', '01', '1070', '1071', '2', '', 1000, 160, 0, 1160, 0, 0, '2026-01-11', 1, 0, 0);
CREATE TABLE pdvcdx (pdvcdx_ptr INT, pdvcdx_plu VARCHAR(10), pdvcdx_vod VARCHAR(2) DEFAULT '', pdvcdx_subcalc DECIMAL(18,4), pdvcdx_ivacalc DECIMAL(18,4),
    pdvcdx_iepscalc DECIMAL(18,4), pdvcdx_dsccalc DECIMAL(18,4), pdvcdx_fechaventa DATETIME);
INSERT INTO pdvcdx (pdvcdx_ptr, pdvcdx_plu, pdvcdx_vod, pdvcdx_subcalc, pdvcdx_ivacalc, pdvcdx_iepscalc, pdvcdx_dsccalc, pdvcdx_fechaventa) VALUES
    (1, '11101', '', 500, 80, 0, 0, '2026-01-10'), (2, '11102', '', 1000, 160, 0, 0, '2026-01-10'), (2, '21101', 'V', 18, 2.88, 0, 0, '2026-01-10'),
    (4, '21101', '', 100, 16, 0, 0, '2026-01-10'), (5, '11102', '', 1000, 160, 0, 0, '2026-01-11');
CREATE TABLE pdvpag (pdvpag_ptr INT, pdvpag_plu VARCHAR(10), pdvpag_imp DECIMAL(18,4), pdvpag_fechaventa DATETIME);
INSERT INTO pdvpag VALUES (1, '91001', 580, '2026-01-10'), (2, '92001', 1160, '2026-01-10'), (4, '91001', 116, '2026-01-10'), (5, '92001', 1160, '2026-01-11');
CREATE VIEW vwCdxFecVta AS
SELECT pdvcdx_ptr AS aPtr, pdvcdx_plu AS aPlu, pdvcdx_vod AS aVod, pdvcdx_fechaventa AS aFecVta, pdvcdx_subcalc AS aSubCalc, pdvcdx_ivacalc AS aIvaCalc,
       pdvcdx_iepscalc AS aIepsCalc, pdvcdx_dsccalc AS adscCalc
FROM pdvcdx;
INSERT INTO salestotals (salestotals_fechaventa, salestotals_status, salestotals_now, salestotals_dayofweek, salestotals_subtotal, salestotals_tax,
    salestotals_totalsales, salestotals_ieps, salestotals_pluscount, salestotals_personscount, salestotals_firstorder, salestotals_lastorder) VALUES
    ('2026-01-10', 1, 0, 6, 1500, 240, 1740, 0, 12, 5, '2026-01-10 13:00:00', '2026-01-10 14:00:00');
-- The uploaded days, as the sales database keeps them (002's FrmPdv lists them).
DROP TABLE IF EXISTS data;
CREATE TABLE data (data_id INT, data_salesdate DATETIME, data_createdon DATETIME, data_lastupdatedon DATETIME);
INSERT INTO data VALUES (1, '2026-01-10', '2026-01-11 02:00:00', '2026-01-11 02:00:00');

-- database: BDPdv
-- sci: the PDV's parameter rows; CODIGO 1042 holds the key the web API reads at startup (IAuthService.GetApiKeyAsync).
DROP TABLE IF EXISTS sci;
CREATE TABLE sci (CODIGO VARCHAR(10) PRIMARY KEY, VALOR VARCHAR(200));
INSERT INTO sci VALUES ('1042', 'sci-1042-key');

-- database: BDOrders_Pdv
-- The void-outbox procedures of 004 (GalsaTo.Classes.SqlBodies) that PdvCdxVoidOutboxWorker calls, in SQLite terms; a
-- table-valued @ids (dbo.bigintidlist) arrives as a JSON array. The synonyms pdvcdx, pdvmca and pdvemp are BDPdv's tables.
-- procedure: pdvcdxvoidoutbox_enqueue_from_pdvcdx
DROP TABLE IF EXISTS temp.src;
CREATE TEMP TABLE src AS
SELECT c.PdvCdx_Cve AS pdvcdx_cve, c.PdvCdx_Ptr AS pdvcdx_ptr, c.PdvCdx_Cta AS pdvcdx_cta, c.PdvCdx_Can AS pdvcdx_can, c.PdvCdx_Uni AS pdvcdx_uni,
    c.PdvCdx_Sub AS pdvcdx_sub, c.PdvCdx_Vod AS pdvcdx_vod, c.PdvCdx_GteCanc AS pdvcdx_gtecanc, c.PdvCdx_Ord AS pdvcdx_ord, c.PdvCdx_HorCanc AS pdvcdx_horcanc,
    c.PdvCdx_Plu AS pdvcdx_plu, c.PdvCdx_Iva AS pdvcdx_iva, c.PdvCdx_Mca AS pdvcdx_mca, rtrim(mca.PdvMca_Des) AS pdvcdx_mca_des, c.PdvCdx_NomL AS pdvcdx_noml,
    rtrim(ord.PdvEmp_NomL) AS pdvcdx_ordname, rtrim(gtecanc.PdvEmp_NomL) AS pdvcdx_gtecancname,
    lower(hex(hashbytes('SHA2_256', ifnull(c.PdvCdx_Cve, '') || '|' || ifnull(c.PdvCdx_Ptr, '') || '|' || ifnull(c.PdvCdx_Cta, '') || '|' ||
        ifnull(c.PdvCdx_Plu, '') || '|' || ifnull(c.PdvCdx_HorCanc, '')))) AS keyhash
FROM BDPdv.dbo.PdvCdx c
LEFT JOIN BDPdv.dbo.PdvMca mca ON mca.PdvMca_Cve = c.PdvCdx_Mca
LEFT JOIN BDPdv.dbo.PdvEmp ord ON ord.PdvEmp_Cve = c.PdvCdx_Ord
LEFT JOIN BDPdv.dbo.PdvEmp gtecanc ON gtecanc.PdvEmp_Cve = c.PdvCdx_GteCanc
WHERE c.PdvCdx_Vod = 'V' AND keyhash NOT IN (SELECT keyhash FROM pdvcdxvoidoutbox) ORDER BY c.PdvCdx_HorCanc LIMIT @maxrows;
UPDATE pdvcdxvoidoutbox SET pdvcdxcve = s.pdvcdx_cve, pdvcdxptr = s.pdvcdx_ptr, pdvcdxcta = s.pdvcdx_cta, pdvcdxcan = s.pdvcdx_can, pdvcdxuni = s.pdvcdx_uni,
    pdvcdxsub = s.pdvcdx_sub, pdvcdxvod = s.pdvcdx_vod, pdvcdxgtecanc = s.pdvcdx_gtecanc, pdvcdxord = s.pdvcdx_ord, pdvcdxhorcanc = s.pdvcdx_horcanc,
    pdvcdxplu = s.pdvcdx_plu, pdvcdxiva = s.pdvcdx_iva, pdvcdxmca = s.pdvcdx_mca, pdvcdxmcades = s.pdvcdx_mca_des, pdvcdxnoml = s.pdvcdx_noml,
    pdvcdxordname = s.pdvcdx_ordname, pdvcdxgtecancname = s.pdvcdx_gtecancname
FROM temp.src s WHERE s.keyhash = pdvcdxvoidoutbox.keyhash AND pdvcdxvoidoutbox.outboxstatus <> 1;
INSERT INTO pdvcdxvoidoutbox (keyhash, pdvcdxcve, pdvcdxptr, pdvcdxcta, pdvcdxcan, pdvcdxuni, pdvcdxsub, pdvcdxvod, pdvcdxgtecanc, pdvcdxord, pdvcdxhorcanc,
    pdvcdxplu, pdvcdxiva, pdvcdxmca, pdvcdxmcades, pdvcdxnoml, pdvcdxordname, pdvcdxgtecancname)
SELECT s.keyhash, s.pdvcdx_cve, s.pdvcdx_ptr, s.pdvcdx_cta, s.pdvcdx_can, s.pdvcdx_uni, s.pdvcdx_sub, s.pdvcdx_vod, s.pdvcdx_gtecanc, s.pdvcdx_ord,
    s.pdvcdx_horcanc, s.pdvcdx_plu, s.pdvcdx_iva, s.pdvcdx_mca, s.pdvcdx_mca_des, s.pdvcdx_noml, s.pdvcdx_ordname, s.pdvcdx_gtecancname
FROM temp.src s WHERE NOT EXISTS (SELECT 1 FROM pdvcdxvoidoutbox o WHERE o.keyhash = s.keyhash);
-- procedure: pdvcdxvoidoutbox_pick
UPDATE pdvcdxvoidoutbox SET outboxstatus = 3
WHERE outboxid IN (SELECT outboxid FROM pdvcdxvoidoutbox WHERE outboxstatus = 0 AND (retryafterutc IS NULL OR retryafterutc <= sysutcdatetime())
                   ORDER BY outboxid LIMIT @batchsize)
RETURNING outboxid, keyhash, pdvcdxcve, pdvcdxptr, pdvcdxcta, pdvcdxcan, pdvcdxuni, pdvcdxsub, pdvcdxvod, pdvcdxgtecanc, pdvcdxord, pdvcdxhorcanc,
    pdvcdxplu, pdvcdxiva, pdvcdxmca, pdvcdxmcades, pdvcdxnoml, pdvcdxordname, pdvcdxgtecancname;
-- procedure: pdvcdxvoidoutbox_marksent
UPDATE pdvcdxvoidoutbox SET outboxstatus = 1, sentutc = sysutcdatetime() WHERE outboxid IN (SELECT value FROM json_each(@ids));
-- procedure: pdvcdxvoidoutbox_markfailed
UPDATE pdvcdxvoidoutbox SET outboxstatus = 2, attemptcount = attemptcount + 1, lasterror = @err,
    retryafterutc = dateadd('minute', CASE WHEN attemptcount < 5 THEN 1 << attemptcount ELSE 30 END, sysutcdatetime())
WHERE outboxid IN (SELECT value FROM json_each(@ids));

