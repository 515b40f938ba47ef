-- Схема "Tepl" базы программы (по умолчанию TeplExchDB на localhost:5432, роль webtep).
-- Таблицы, представления и функции, которые называют PostGR1 (Fensavo) и движок опроса (ReaderTepl).
-- Имена параметров функций - как их пишет код (Npgsql 4 вызывает функции с именованными параметрами).
CREATE SCHEMA IF NOT EXISTS "Tepl";

-- Объекты учета
CREATE TABLE "Tepl"."PlaceTyp_cnt" (typ_id serial PRIMARY KEY, "Name" text);
CREATE TABLE "Tepl"."Places_cnt" (plc_id serial PRIMARY KEY, place_id int NOT NULL DEFAULT 0, typ_id int, "Name" text, "Comment" text);
CREATE TABLE "Tepl"."PropTypPlc" (prop_id serial PRIMARY KEY, typ_id int, "Name" text);
CREATE TABLE "Tepl"."PropPlc_cnt" (ppr_id serial PRIMARY KEY, plc_id int NOT NULL, prop_id int NOT NULL, "ValueProp" text);

-- Ресурсы и параметры ресурсов объектов учета (prp_id - ключ архивов)
CREATE TABLE "Tepl"."Resourse_cnt" (res_id serial PRIMARY KEY, icon bytea, "Name" text, "Comment" text);
-- ResIndefer - обозначение параметра у УСПД
CREATE TABLE "Tepl"."ParametrResourse" ("ParamRes_id" serial PRIMARY KEY, res_id int, "Name" text, "ResIndefer" text);
CREATE TABLE "Tepl"."ParamResPlc_cnt" (prp_id serial PRIMARY KEY, plc_id int NOT NULL, "ParamRes_id" int, "Master" boolean NOT NULL DEFAULT false);

-- Соединения, приборы, точки опроса
-- typ_con_id - номер BDConfigTepl.ConnectType.enTypeConnect
CREATE TABLE "Tepl"."ConnectType" (typ_con_id int PRIMARY KEY, "Name" text);
-- УСПД объекта учета: Version 1 - двоичный протокол (AutoLoad ... PeriodTest, PriorityIP "адрес:порт", мс),
-- 2 - REST API (API_IPAddress ... Paswprd)
CREATE TABLE "Tepl"."USPD_cnt" (uspd_id serial PRIMARY KEY, plc_id int, "Name" text, "Version" int NOT NULL DEFAULT 1,
    "AutoLoad" boolean NOT NULL DEFAULT false, "PriorityIP" text, "SlaveOn" boolean NOT NULL DEFAULT false, "MaxRepeat" int NOT NULL DEFAULT 3,
    "TimeOutSend" int NOT NULL DEFAULT 5000, "PeriodTest" int NOT NULL DEFAULT 30000,
    "API_IPAddress" text, "Port" int, "Login" text, "Paswprd" text);
-- Соединение объекта учета (в УСПД, если uspd_id задан); starter_id - поток опроса, 0 - любой
CREATE TABLE "Tepl"."Connect_cnt" (con_id serial PRIMARY KEY, plc_id int NOT NULL, typ_con_id int NOT NULL, "Name" text,
    starter_id int NOT NULL DEFAULT 0, uspd_id int);
-- Опрашиваемый объект соединения: тайминги (мс), правила опроса по времени и период (с)
CREATE TABLE "Tepl"."ConfigConnect_cnt" ("Conf_id" serial PRIMARY KEY, con_id int NOT NULL, "Name" text,
    "TimeOutAnswer" int NOT NULL DEFAULT 3000, "TimeOutAfter" int NOT NULL DEFAULT 100, "MaxRepeat" int NOT NULL DEFAULT 3,
    "TimeOutAnswerGSM" int NOT NULL DEFAULT 20000, "TimeOutAfterGSM" int NOT NULL DEFAULT 500, "MaxRepeatGSM" int NOT NULL DEFAULT 3,
    "RepeatErrorRead" boolean NOT NULL DEFAULT false, "ReadTimes" text, "ReadPeriod" text);
-- Настройки связи объекта: имя - свойство Info-класса SerialTepl его типа соединения (PortName, IPAdr, nPort ...),
-- иначе свойство узла ConnectConfigNode (Lora_Orion_Net_point, RadioLinkPortMode, RADIOLINKInfo.IP_Port ...)
CREATE TABLE "Tepl"."TypePropertyConnect" (typ_id serial PRIMARY KEY, typ_con_id int, "Name" text);
CREATE TABLE "Tepl"."ProperConnect_cnt" ("Conf_id" int NOT NULL, typ_id int NOT NULL, "ValueProp" text);
CREATE TABLE "Tepl"."TypeDevices" (dev_typ_id int PRIMARY KEY, "Name" text);
CREATE TABLE "Tepl"."DeviceTypeParametr" (pr_typ_id serial PRIMARY KEY, dev_typ_id int, "Name" text);
CREATE TABLE "Tepl"."Device_cnt" (dev_id serial PRIMARY KEY, dev_typ_id int, "Numbe" text, "Conf_id" int);
CREATE TABLE "Tepl"."Device_Property" (dev_id int NOT NULL, id_type_property int NOT NULL, "Propert_Value" text);
-- Точка опроса: одна на параметр; PostGR1 соединяет ее с параметром и по prp_id, и по pr_id
CREATE TABLE "Tepl"."PointRead" (prp_id int PRIMARY KEY, pr_id int GENERATED ALWAYS AS (prp_id) STORED, dev_id int NOT NULL, pr_typ_id int);
-- Датчик параметра: OnKoff - пересчет по коэффициентам A, B, C его типа
CREATE TABLE "Tepl"."TypeSensor" (typ_s_id serial PRIMARY KEY, "Name" text, "A" real NOT NULL DEFAULT 0, "B" real NOT NULL DEFAULT 1, "C" real NOT NULL DEFAULT 0);
CREATE TABLE "Tepl"."Sensor_cnt" (s_id serial PRIMARY KEY, prp_id int NOT NULL, "OnKoff" boolean NOT NULL DEFAULT false, typ_s_id int);
CREATE TABLE "Tepl"."Sensor_Property" (s_id int NOT NULL, id_type_property int NOT NULL, "Propert_Value" text);

-- Архивы: typ_arh 0 текущие, 1 часовые, 2 суточные, 3 месячные, 4 получасовые, 5 произвольные
CREATE TABLE "Tepl"."TypeArhiv" (ind int PRIMARY KEY, "DislayN" text);
INSERT INTO "Tepl"."TypeArhiv" VALUES (0, 'Текущий'), (1, 'Часовой'), (2, 'Суточный'), (3, 'Месячный'), (4, 'Получасовой'), (5, 'Произвольный');
CREATE TABLE "Tepl"."DataArchiveTable" (prp_id int NOT NULL, typ_arh int NOT NULL, "DateValue" timestamp NOT NULL,
    "DataValue" double precision, "QuwalValue" int NOT NULL DEFAULT 192, PRIMARY KEY (prp_id, typ_arh, "DateValue"));
CREATE TABLE "Tepl"."MasterArchiveTable" (prp_id int NOT NULL, typ_arh int NOT NULL, "DateValue" timestamp NOT NULL,
    "DataValue" double precision, PRIMARY KEY (prp_id, typ_arh, "DateValue"));
-- Качество последних чтений по заданиям опроса
CREATE TABLE "Tepl"."ArhivErrors" ("Task_id" int NOT NULL, "DateValue" timestamp NOT NULL, quality int NOT NULL);
CREATE TABLE "Tepl"."Journal" (jid int NOT NULL, "Descr" text, prp_id int NOT NULL, "DateStart" timestamp NOT NULL, "DateEnd" timestamp, "Comment" text, "Value" double precision);
CREATE TABLE "Tepl"."DeviceTimeDiff" (dev_id int NOT NULL, "DeviceTime" timestamp, "ServerTime" timestamp NOT NULL);
-- Выгрузки XML 80020 по дням
CREATE TABLE "Tepl"."A41_EXPORT" ("Date" date PRIMARY KEY, "Number" int NOT NULL);

-- Аварийные события
CREATE TABLE "Tepl"."EventPatern" (ev_pat_id serial PRIMARY KEY, "Name" text, "Comment" text, "OnFault" boolean, "CommentFault" text, "CommentNormal" text, "Period" int);
CREATE TABLE "Tepl"."Event_cnt" (ev_id serial PRIMARY KEY, ev_pat_id int, prp_id int, "Comment" text, "AutoStart" boolean, "OnArhivs" boolean);
CREATE TABLE "Tepl"."ArhivContingency" (prp_id int NOT NULL, ev_pat_id int, "DateSample" timestamp NOT NULL, "DateQuery" timestamp,
    quality int, "Comment" text, "Operator" text, "Accident" boolean);
CREATE TABLE "Tepl"."ContingencyComment" (prp_id int NOT NULL, "DateComment" timestamp NOT NULL, "Operator" text, "Comment" text, "Description" text);

-- Задания опроса (typ_task = ReaderTepl.TaskType), сессии опросчиков (Starter) и клиентов
CREATE TABLE "Tepl"."Task_cnt" ("Task_id" serial PRIMARY KEY, "PRP_ID" int NOT NULL, typ_task int NOT NULL, "Activ" boolean NOT NULL DEFAULT true,
    "Period" int, days int, hours timestamp, mask int);
CREATE TABLE "Tepl"."Starter_cnt" (starter_id int NOT NULL, pid int NOT NULL, ip text NOT NULL, "DateStart" timestamp NOT NULL DEFAULT now());
-- Адрес сервера Remoting потока опроса (BDNode.Starter)
CREATE TABLE "Tepl"."StarterRemoting" (starter_id int PRIMARY KEY, "remotingHost" text, "remotingPort" int);
CREATE TABLE "Tepl"."ActiveSessions" (id serial PRIMARY KEY, "Name" text, state int, "LastTime" timestamp NOT NULL DEFAULT now());

-- Настройки базы (SMTP-*, TemplateReport, флаги журналов)
CREATE TABLE "Tepl"."BDProperties" (id serial PRIMARY KEY, "Name" text NOT NULL UNIQUE, "Value" text);

-- Шаблоны отчетов
CREATE TABLE "Tepl"."PaternRep_cnt" (pat_id serial PRIMARY KEY, "Name" text, parent_pat_id int, "Comment" text, pat_type int,
    pat_file text, htmlpat_file text, "PlcPropFilter" text, "endOfDayHour" int, typ_arh int, txt_export text);
CREATE TABLE "Tepl"."PaternToPlc" (pat_id int NOT NULL, typ_id int NOT NULL);
CREATE TABLE "Tepl"."GroupParRep" (gr_id serial PRIMARY KEY, pat_id int NOT NULL, parent_gr int NOT NULL DEFAULT -1, "Name" text, "Comment" text, "VisiblAtr" int, "fSort" int);
CREATE TABLE "Tepl"."ParametrRep_cnt" (prrep_id serial PRIMARY KEY, pat_id int NOT NULL, gr_id int, "Name" text, "Comment" text,
    "FCalc" int, "Formula" text, prp_id int, "VisiblAtr" int, "fSort" int);
CREATE TABLE "Tepl"."ElToPR_Rep" (prrep_id int NOT NULL, pat_id int NOT NULL, "ParamRes_id" int NOT NULL);
CREATE TABLE "Tepl"."FormulValue" (fv_id serial PRIMARY KEY, pat_id int NOT NULL, prrep_id int NOT NULL, pr_id int, "Name" text, type_data int);
CREATE TABLE "Tepl"."AutoReportTask" (id serial PRIMARY KEY, template_id int NOT NULL, type_arhiv int NOT NULL, directory text, emails text,
    ok boolean NOT NULL DEFAULT true, date_start timestamp NOT NULL DEFAULT now(), plc_id int NOT NULL, first_date timestamp, last_date timestamp,
    do_date timestamp, "Sending_period" text);

-- Пользователи
CREATE TABLE "Tepl"."User_cnt" (usr_id serial PRIMARY KEY, "Login" text NOT NULL UNIQUE, "Password" text, "Name" text);
CREATE TABLE "Tepl"."GroupToUserRelations" (grp_id int NOT NULL, usr_id int NOT NULL);
CREATE TABLE "Tepl"."UserProperties" (usr_id int NOT NULL, "prType" int NOT NULL, "prValue" text);
CREATE TABLE "Tepl"."UserPlace" (usr_id int NOT NULL, plc_id int NOT NULL);
CREATE TABLE "Tepl"."UserPreferencedReports" (usr_id int NOT NULL, plc_typ_id int NOT NULL, "ParamRes_ids" text, pat_id int);

-- Сведения об объекте учета (GetPlace_info, GetPlace, GetPlacePatern)
CREATE VIEW "Tepl"."PlaceInfo" AS
    SELECT p.plc_id, p.place_id, p.typ_id, p."Name" AS "NameObject", p."Comment" AS "CommentObject",
        pp."Name" AS "BuildingAddress", p."Name" AS "AppartmentNumber"
    FROM "Tepl"."Places_cnt" p LEFT JOIN "Tepl"."Places_cnt" pp ON pp.plc_id = p.place_id;

-- Параметры ресурсов объекта учета с именами (GetParamResPLC и др.)
CREATE VIEW "Tepl"."ResPlc" AS
    SELECT prp.prp_id, pr.res_id, r."Name" AS "NameResourse", pr."Name" AS "NameParametr", prp."ParamRes_id", prp.plc_id
    FROM "Tepl"."ParamResPlc_cnt" prp
    LEFT JOIN "Tepl"."ParametrResourse" pr ON pr."ParamRes_id" = prp."ParamRes_id"
    LEFT JOIN "Tepl"."Resourse_cnt" r ON r.res_id = pr.res_id;

-- Архивы
CREATE FUNCTION "Tepl"."InsertArh"("pDateValue" timestamp, "pDataValue" double precision, ptyp_arh int, ppr_id int) RETURNS void AS $$
    INSERT INTO "Tepl"."DataArchiveTable" (prp_id, typ_arh, "DateValue", "DataValue") VALUES ($4, $3, $1, $2)
    ON CONFLICT (prp_id, typ_arh, "DateValue") DO UPDATE SET "DataValue" = EXCLUDED."DataValue";
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."DeleteArhivs"(ppr_id text, ptyp_arh text, "pDate1" timestamp, "pDate2" timestamp) RETURNS void AS $$
    DELETE FROM "Tepl"."DataArchiveTable"
    WHERE prp_id = ANY ($1::int[]) AND typ_arh = ANY ($2::int[]) AND "DateValue" BETWEEN $3 AND $4;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."DeleteArchivesFast"(param_array text, archive_array text, start_date timestamp, end_date timestamp) RETURNS boolean AS $$
    DELETE FROM "Tepl"."DataArchiveTable"
    WHERE prp_id = ANY ($1::int[]) AND typ_arh = ANY ($2::int[]) AND "DateValue" BETWEEN $3 AND $4;
    SELECT true;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetArhivOne"(ptyp_arh int, ppr_id int)
RETURNS TABLE ("DateValue" timestamp, "DataValue" double precision, "QuwalValue" int) AS $$
    SELECT "DateValue", "DataValue", "QuwalValue" FROM "Tepl"."DataArchiveTable"
    WHERE typ_arh = $1 AND prp_id = $2 ORDER BY "DateValue";
$$ LANGUAGE sql;

-- NULL, если по параметру ничего не записано
CREATE FUNCTION "Tepl"."GetLastData"(pprp_id int, ptyp_arh int) RETURNS timestamp AS $$
    SELECT max("DateValue") FROM "Tepl"."DataArchiveTable" WHERE prp_id = $1 AND typ_arh = $2;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetArhivMany"(typ_arh int, ppr_id text)
RETURNS TABLE (pr_id int, "DateValue" timestamp, "DataValue" double precision, "QuwalValue" int) AS $$
    SELECT a.prp_id, a."DateValue", a."DataValue", a."QuwalValue" FROM "Tepl"."DataArchiveTable" a
    WHERE a.typ_arh = $1 AND a.prp_id = ANY ($2::int[]) ORDER BY a."DateValue", a.prp_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetArhivMany_interval"(typ_arh int, ppr_id text, date1 timestamp, date2 timestamp)
RETURNS TABLE (pr_id int, "DateValue" timestamp, "DataValue" double precision, "QuwalValue" int) AS $$
    SELECT a.prp_id, a."DateValue", a."DataValue", a."QuwalValue" FROM "Tepl"."DataArchiveTable" a
    WHERE a.typ_arh = $1 AND a.prp_id = ANY ($2::int[]) AND a."DateValue" BETWEEN $3 AND $4 ORDER BY a."DateValue", a.prp_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetTypeArh"() RETURNS SETOF "Tepl"."TypeArhiv" AS $$
    SELECT * FROM "Tepl"."TypeArhiv" ORDER BY ind;
$$ LANGUAGE sql;

-- Параметры "ведущего" учета (MaintainersEvaluation): список prp_id текстом "{5,17}"
CREATE FUNCTION "Tepl"."GetMasterIDs"() RETURNS text AS $$
    SELECT array_agg(prp_id ORDER BY prp_id)::text FROM "Tepl"."ParamResPlc_cnt" WHERE "Master";
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."InsertMasterArh"("pDateValue" timestamp, "pDataValue" double precision, ptyp_arh int, ppr_id int) RETURNS void AS $$
    INSERT INTO "Tepl"."MasterArchiveTable" (prp_id, typ_arh, "DateValue", "DataValue") VALUES ($4, $3, $1, $2)
    ON CONFLICT (prp_id, typ_arh, "DateValue") DO UPDATE SET "DataValue" = EXCLUDED."DataValue";
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."DeleteMasterArhivs"(ppr_id text, ptyp_arh text, "pDate1" timestamp, "pDate2" timestamp) RETURNS void AS $$
    DELETE FROM "Tepl"."MasterArchiveTable"
    WHERE prp_id = ANY ($1::int[]) AND typ_arh = ANY ($2::int[]) AND "DateValue" BETWEEN $3 AND $4;
$$ LANGUAGE sql;

-- Объекты учета и их параметры
CREATE FUNCTION "Tepl"."GetPlace_info"(plc_id int) RETURNS SETOF "Tepl"."PlaceInfo" AS $$
    SELECT * FROM "Tepl"."PlaceInfo" p WHERE p.plc_id = $1;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetPlace"(parentplc_id int) RETURNS SETOF "Tepl"."PlaceInfo" AS $$
    SELECT * FROM "Tepl"."PlaceInfo" p WHERE p.place_id = $1 ORDER BY p.plc_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetPlacePatern"(parentplc_id int, pat_id int) RETURNS SETOF "Tepl"."PlaceInfo" AS $$
    SELECT p.* FROM "Tepl"."PlaceInfo" p
    WHERE p.place_id = $1 AND p.typ_id IN (SELECT t.typ_id FROM "Tepl"."PaternToPlc" t WHERE t.pat_id = $2) ORDER BY p.plc_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetTypePlc"() RETURNS SETOF "Tepl"."PlaceTyp_cnt" AS $$
    SELECT * FROM "Tepl"."PlaceTyp_cnt" ORDER BY typ_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetParamResPLC"(pplc_id int) RETURNS SETOF "Tepl"."ResPlc" AS $$
    SELECT * FROM "Tepl"."ResPlc" r WHERE r.plc_id = $1 ORDER BY r.prp_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetParamResPLCRep"(pplc_id int, pat_id int) RETURNS SETOF "Tepl"."ResPlc" AS $$
    SELECT r.* FROM "Tepl"."ResPlc" r
    WHERE r.plc_id = $1 AND r."ParamRes_id" IN (SELECT e."ParamRes_id" FROM "Tepl"."ElToPR_Rep" e WHERE e.pat_id = $2) ORDER BY r.prp_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetParamEventResPLC"(pplc_id int)
RETURNS TABLE (prp_id int, res_id int, "NameResourse" text, "NameParametr" text, ev_id int, ev_pat_id int) AS $$
    SELECT r.prp_id, r.res_id, r."NameResourse", r."NameParametr", e.ev_id, e.ev_pat_id
    FROM "Tepl"."ResPlc" r JOIN "Tepl"."Event_cnt" e ON e.prp_id = r.prp_id WHERE r.plc_id = $1 ORDER BY r.prp_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetPRName"(ppr_id text) RETURNS TABLE (ind int, "DislayN" text) AS $$
    SELECT r.prp_id, r."NameParametr" FROM "Tepl"."ResPlc" r WHERE r.prp_id = ANY ($1::int[]) ORDER BY r.prp_id;
$$ LANGUAGE sql;

-- Свойства объекта учета
CREATE FUNCTION "Tepl"."GetPropPlace"(pplc_id int) RETURNS TABLE (ppr_id int, prop_id int, "Name" text, "ValueProp" text) AS $$
    SELECT pp.ppr_id, pp.prop_id, t."Name", pp."ValueProp"
    FROM "Tepl"."PropPlc_cnt" pp LEFT JOIN "Tepl"."PropTypPlc" t ON t.prop_id = pp.prop_id WHERE pp.plc_id = $1 ORDER BY pp.ppr_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."UpdatePropPLC"(ppr_ids text, pvalueprops text) RETURNS void AS $$
    UPDATE "Tepl"."PropPlc_cnt" pp SET "ValueProp" = v.val
    FROM unnest($1::int[], $2::text[]) AS v(id, val) WHERE pp.ppr_id = v.id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."InsertPropPLC"(pplc_id int, pvalueprops text, pprop_ids text) RETURNS void AS $$
    INSERT INTO "Tepl"."PropPlc_cnt" (plc_id, prop_id, "ValueProp") SELECT $1, v.id, v.val FROM unnest($3::int[], $2::text[]) AS v(id, val);
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."DeletePropPlc"(ppr_id text) RETURNS void AS $$
    DELETE FROM "Tepl"."PropPlc_cnt" WHERE ppr_id = ANY ($1::int[]);
$$ LANGUAGE sql;

-- Соединения и приборы
CREATE FUNCTION "Tepl"."GetProperConnectType"() RETURNS TABLE (typ_id int, typ_con_id int, "Name" text, "ConnectName" text) AS $$
    SELECT t.typ_id, t.typ_con_id, t."Name", c."Name"
    FROM "Tepl"."TypePropertyConnect" t LEFT JOIN "Tepl"."ConnectType" c ON c.typ_con_id = t.typ_con_id ORDER BY t.typ_id;
$$ LANGUAGE sql;

-- pconf_id = -1: приборы всех конфигураций соединений
CREATE FUNCTION "Tepl"."GetDevice"(pplc_id int, pconf_id int) RETURNS TABLE (dev_id int, dev_typ_id int, "Numbe" text, "Conf_id" int, "Name" text) AS $$
    SELECT DISTINCT d.dev_id, d.dev_typ_id, d."Numbe", d."Conf_id", t."Name"
    FROM "Tepl"."Device_cnt" d
    JOIN "Tepl"."PointRead" p ON p.dev_id = d.dev_id
    JOIN "Tepl"."ParamResPlc_cnt" prp ON prp.prp_id = p.prp_id
    LEFT JOIN "Tepl"."TypeDevices" t ON t.dev_typ_id = d.dev_typ_id
    WHERE prp.plc_id = $1 AND ($2 = -1 OR d."Conf_id" = $2) ORDER BY d.dev_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetUSPD"(pplc_id int) RETURNS SETOF "Tepl"."USPD_cnt" AS $$
    SELECT * FROM "Tepl"."USPD_cnt" u WHERE u.plc_id = $1 ORDER BY u.uspd_id;
$$ LANGUAGE sql;

-- Аварийные события; ppr_id с -1 - все
CREATE FUNCTION "Tepl"."GetEvent"(ppr_id text) RETURNS SETOF "Tepl"."Event_cnt" AS $$
    SELECT * FROM "Tepl"."Event_cnt" e WHERE -1 = ANY ($1::int[]) OR e.prp_id = ANY ($1::int[]) ORDER BY e.ev_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetEventPatern"() RETURNS SETOF "Tepl"."EventPatern" AS $$
    SELECT * FROM "Tepl"."EventPatern" ORDER BY ev_pat_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetArhivContingency"(startdate timestamp, enddate timestamp, prp_ids text) RETURNS SETOF "Tepl"."ArhivContingency" AS $$
    SELECT * FROM "Tepl"."ArhivContingency" a
    WHERE a."DateSample" BETWEEN $1 AND $2 AND a.prp_id = ANY ($3::int[]) ORDER BY a."DateSample", a.prp_id;
$$ LANGUAGE sql;

-- Шаблоны отчетов; typ_id - id объекта учета текстом
CREATE FUNCTION "Tepl"."GetPaterns"(typ_id text) RETURNS TABLE (ind int, "DislayN" text) AS $$
    SELECT r.pat_id, r."Name" FROM "Tepl"."PaternRep_cnt" r
    WHERE r.pat_id IN (SELECT t.pat_id FROM "Tepl"."PaternToPlc" t JOIN "Tepl"."Places_cnt" p ON p.typ_id = t.typ_id WHERE p.plc_id = $1::int)
    ORDER BY r.pat_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetChildGroupPatern"(pparent_id int, ppat_id int) RETURNS TABLE (ind int, "DislayN" text) AS $$
    SELECT g.gr_id, g."Name" FROM "Tepl"."GroupParRep" g WHERE g.pat_id = $2 AND g.parent_gr = $1 ORDER BY g."fSort", g.gr_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetColumnRep"(pgr_id int, pat_id int)
RETURNS TABLE (prrep_id int, "Name" text, "FCalc" int, "Formula" text, prp_id int, "VisiblAtr" int, "fSort" int) AS $$
    SELECT r.prrep_id, r."Name", r."FCalc", r."Formula", r.prp_id, r."VisiblAtr", r."fSort"
    FROM "Tepl"."ParametrRep_cnt" r WHERE r.gr_id = $1 AND r.pat_id = $2 ORDER BY r."fSort", r.prrep_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetElToPr"(parentplc_id int) RETURNS TABLE (prrep_id int, "ParamRes_id" int) AS $$
    SELECT e.prrep_id, e."ParamRes_id" FROM "Tepl"."ElToPR_Rep" e WHERE e.pat_id = $1 ORDER BY e.prrep_id;
$$ LANGUAGE sql;

-- pplc_id - id шаблона, pat_id - prrep_id (так их передает PostGR1.GetPatternFormulValues)
CREATE FUNCTION "Tepl"."GetFormulValue"(pplc_id int, pat_id int) RETURNS TABLE (fv_id int, prrep_id int, pr_id int, "Name" text, type_data int) AS $$
    SELECT f.fv_id, f.prrep_id, f.pr_id, f."Name", f.type_data FROM "Tepl"."FormulValue" f WHERE f.pat_id = $1 AND f.prrep_id = $2 ORDER BY f.fv_id;
$$ LANGUAGE sql;

-- Настройки базы: вторая и третья колонки - имя и значение
CREATE FUNCTION "Tepl"."GetBDProperties"() RETURNS SETOF "Tepl"."BDProperties" AS $$
    SELECT * FROM "Tepl"."BDProperties" ORDER BY id;
$$ LANGUAGE sql;

-- Сессии клиентов: session_id <= 0 - новая сессия
CREATE FUNCTION "Tepl"."UpdateSession"(session_id int, session_name text, session_state int) RETURNS SETOF "Tepl"."ActiveSessions" AS $$
    INSERT INTO "Tepl"."ActiveSessions" (id, "Name", state, "LastTime")
    VALUES (CASE WHEN $1 > 0 THEN $1 ELSE nextval(pg_get_serial_sequence('"Tepl"."ActiveSessions"', 'id')) END, $2, $3, now())
    ON CONFLICT (id) DO UPDATE SET "Name" = EXCLUDED."Name", state = EXCLUDED.state, "LastTime" = EXCLUDED."LastTime"
    RETURNING *;
$$ LANGUAGE sql;

-- Сессии опросчиков (Starter): живая сессия - та, чей процесс сервера есть в pg_stat_activity этой базы
CREATE FUNCTION "Tepl".clear_starter_id() RETURNS void AS $$
    DELETE FROM "Tepl"."Starter_cnt" WHERE pid NOT IN (SELECT pid FROM pg_stat_activity WHERE datname = current_database());
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl".count_sesion_starter() RETURNS int AS $$
    SELECT count(*)::int FROM "Tepl"."Starter_cnt" WHERE pid <> pg_backend_pid() AND pid IN (SELECT pid FROM pg_stat_activity WHERE datname = current_database());
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl".get_starter_ip(pstarter_id int) RETURNS text AS $$
    SELECT coalesce((SELECT ip FROM "Tepl"."Starter_cnt" WHERE starter_id = $1 AND pid <> pg_backend_pid()
        AND pid IN (SELECT pid FROM pg_stat_activity WHERE datname = current_database()) LIMIT 1), '');
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl".set_pid_starter_id(pstarter_id int) RETURNS void AS $$
    DELETE FROM "Tepl"."Starter_cnt" WHERE pid = pg_backend_pid();
    INSERT INTO "Tepl"."Starter_cnt" (starter_id, pid, ip) VALUES ($1, pg_backend_pid(), coalesce(host(inet_client_addr()), 'local'));
$$ LANGUAGE sql;

-- Пользователи и их права
CREATE FUNCTION "Tepl"."GetUser"("Login" text, "Password" text) RETURNS SETOF "Tepl"."User_cnt" AS $$
    SELECT * FROM "Tepl"."User_cnt" u WHERE u."Login" = $1 AND u."Password" = $2;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetUserProperties"(pusr_id int) RETURNS TABLE ("prType" int, "prValue" text) AS $$
    SELECT p."prType", p."prValue" FROM "Tepl"."UserProperties" p WHERE p.usr_id = $1;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetUserPlaceIds"(usr_id int) RETURNS TABLE (plc_id int) AS $$
    SELECT u.plc_id FROM "Tepl"."UserPlace" u WHERE u.usr_id = $1 ORDER BY u.plc_id;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetUserParamResIds"(usr_id int) RETURNS TABLE ("ParamRes_id" int) AS $$
    SELECT DISTINCT prp."ParamRes_id" FROM "Tepl"."ParamResPlc_cnt" prp JOIN "Tepl"."UserPlace" u ON u.plc_id = prp.plc_id
    WHERE u.usr_id = $1 AND prp."ParamRes_id" IS NOT NULL ORDER BY 1;
$$ LANGUAGE sql;

CREATE FUNCTION "Tepl"."GetUserPatternIds"(usr_id int) RETURNS TABLE (pat_id int) AS $$
    SELECT DISTINCT t.pat_id FROM "Tepl"."PaternToPlc" t JOIN "Tepl"."Places_cnt" p ON p.typ_id = t.typ_id
    JOIN "Tepl"."UserPlace" u ON u.plc_id = p.plc_id WHERE u.usr_id = $1 ORDER BY 1;
$$ LANGUAGE sql;
