-- Configuration for the reader engine tests and the README try (after tepl.sql).
-- Object 1: BACnet/IP device 1234 (model 457) at 127.0.0.1:{BACNET_PORT} with energy (AI 5, AI 7) and an alarm input (BI 1);
-- a second device on a TCP connection to 127.0.0.1:{TCP_PORT}, where nothing listens.
INSERT INTO "Tepl"."TypeDevices" VALUES (457, 'BACnet'), (1, 'Пульсар');
INSERT INTO "Tepl"."DeviceTypeParametr" VALUES (1, 457, 'OBJECT_ANALOG_INPUT:5'), (2, 457, 'OBJECT_ANALOG_INPUT:7'), (3, 457, 'OBJECT_BINARY_INPUT:1'), (4, 1, 'Energy');
INSERT INTO "Tepl"."Places_cnt" (plc_id, place_id, "Name") VALUES (1, 0, 'Котельная');
INSERT INTO "Tepl"."Resourse_cnt" (res_id, "Name") VALUES (1, 'Электроэнергия');
INSERT INTO "Tepl"."ParametrResourse" VALUES (1, 1, 'Энергия ввод 1', 'E1'), (2, 1, 'Энергия ввод 2', 'E2'), (3, 1, 'Авария', 'A'), (4, 1, 'Энергия ТП', 'E3');
INSERT INTO "Tepl"."ParamResPlc_cnt" (prp_id, plc_id, "ParamRes_id") VALUES (1, 1, 1), (2, 1, 2), (3, 1, 3), (4, 1, 4);
INSERT INTO "Tepl"."Connect_cnt" (con_id, plc_id, typ_con_id, "Name") VALUES (1, 1, 1, 'BACnet'), (2, 1, 2, 'TCP');
INSERT INTO "Tepl"."ConfigConnect_cnt" ("Conf_id", con_id, "Name", "TimeOutAnswer") VALUES (1, 1, 'Контроллер', 300), (2, 2, 'ТП', 300);
INSERT INTO "Tepl"."TypePropertyConnect" VALUES (1, 1, 'IpАdr'), (2, 1, 'port'), (3, 2, 'IPAdr'), (4, 2, 'nPort'), (5, 2, 'ServerMode');
INSERT INTO "Tepl"."ProperConnect_cnt" VALUES (1, 1, '127.0.0.1'), (1, 2, '{BACNET_PORT}'), (2, 3, '127.0.0.1'), (2, 4, '{TCP_PORT}'), (2, 5, 'False');
INSERT INTO "Tepl"."Device_cnt" VALUES (1, 457, '1234', 1), (2, 1, '77', 2);
INSERT INTO "Tepl"."PointRead" (prp_id, dev_id, pr_typ_id) VALUES (1, 1, 1), (2, 1, 2), (3, 1, 3), (4, 2, 4);
-- Current values every second (ReadCurrentPeriod = 1), monthly archive gaps since three months ago (ReadMonthArhLacking = 4)
INSERT INTO "Tepl"."Task_cnt" ("PRP_ID", typ_task, "Period", hours, mask) VALUES
    (1, 1, 1000, NULL, 0), (2, 1, 1000, NULL, 0),
    (1, 4, NULL, date_trunc('month', now()) - interval '3 month', 0), (2, 4, NULL, date_trunc('month', now()) - interval '3 month', 0),
    (4, 4, NULL, date_trunc('month', now()) - interval '3 month', 0);
-- Alarm: the input in state 1 (true) is an accident
INSERT INTO "Tepl"."EventPatern" VALUES (1, 'Авария насоса', '', true, 'Насос остановлен', 'Насос в работе', 1000);
INSERT INTO "Tepl"."Event_cnt" VALUES (1, 1, 3, '', true, true);
INSERT INTO "Tepl"."BDProperties" ("Name", "Value") VALUES ('PeriodicalLog', 'true'), ('MonthlyLog', 'true'), ('DepthLog', '30');
INSERT INTO "Tepl"."StarterRemoting" VALUES (0, '127.0.0.1', {REMOTING_PORT});
