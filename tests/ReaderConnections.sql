-- Connections of the other kinds for the reader connection tests (after tepl.sql); Connect_cnt.typ_con_id is ConnectType.enTypeConnect.
-- Listening servers: Pulsar UDP (10) on {UDP_PORT}, Pulsar NS2 TCP (11) on {NS2_PORT}, TvHook (14) on {HOOK_PORT} for client ID HOOK1,
-- TCP in server mode (2) on {TCPS_PORT}, radio link (19) taking ChirpStack uplinks on {HTTP_PORT} (ChirpStack stand-in on {CHIRP_PORT};
-- a second one on {HTTP2_PORT} with a wrong password; a third in TCPClient mode to the radio modem stand-in on {RADIO_PORT}, no ChirpStack settings);
-- clients of the serial device server stand-in on {STAND_PORT}: Moxa (4), Mind (6), Pulsar 4K modem (17), UDP (12), TFTP Vzliot (13).
-- OPC UA (8) at the serial device server stand-in (opc.tcp://), hourly archive; LoRa Orion (20) at the stand-in's WebSocket on {WS_PORT}, device EUI (property 23, Radiomodule_LORA_ID) 70B3D5;
-- Teleofis modem (21) and a USPD2 controller (the USPD controller stand-in on {USPD_PORT}) with one connection.
-- Every device but the NS2 one is DemoDevice (156), which answers without port exchange once the link is up.
INSERT INTO "Tepl"."TypeDevices" VALUES (156, 'DemoDevice'), (187, 'Пульсар-2 NS');
INSERT INTO "Tepl"."DeviceTypeParametr" VALUES (1, 156, 'Energy'), (2, 187, 'Energy');
INSERT INTO "Tepl"."Places_cnt" (plc_id, place_id, "Name") VALUES (1, 0, 'Связь'), (2, 0, 'Контейнер');
INSERT INTO "Tepl"."Resourse_cnt" (res_id, "Name") VALUES (1, 'Электроэнергия');
INSERT INTO "Tepl"."ParametrResourse" SELECT i, 1, 'Энергия ' || i, 'E' || i FROM generate_series(1, 19) i;
INSERT INTO "Tepl"."ParamResPlc_cnt" (prp_id, plc_id, "ParamRes_id") SELECT i, CASE WHEN i IN (16, 17) THEN 2 ELSE 1 END, i FROM generate_series(1, 19) i;
INSERT INTO "Tepl"."Connect_cnt" (con_id, plc_id, typ_con_id, "Name") VALUES (1, 1, 10, 'UDP-сервер'), (2, 1, 11, 'NS2'), (3, 1, 14, 'TvHook'),
    (4, 1, 2, 'TCP-сервер'), (5, 1, 19, 'Радиоканал'), (6, 1, 4, 'Moxa'), (7, 1, 6, 'Mind'), (8, 1, 17, 'Модем 4K'), (9, 1, 12, 'UDP'), (10, 1, 13, 'TFTP'),
    (11, 1, 21, 'Телеофис'), (13, 1, 20, 'LoRa Orion'), (14, 1, 8, 'OPC UA'), (16, 2, 9, 'Контейнер'), (17, 2, 2, 'TCP'),
    (18, 1, 19, 'Радиоканал 2'), (19, 1, 19, 'Радиоканал TCP');
INSERT INTO "Tepl"."USPD_cnt" (uspd_id, plc_id, "Name", "Version", "API_IPAddress", "Port", "Login", "Paswprd") VALUES (1, 1, 'УСПД', 2, '127.0.0.1', {USPD_PORT}, 'oper', 'pw');
INSERT INTO "Tepl"."USPD_cnt" (uspd_id, plc_id, "Name", "Version", "AutoLoad", "PriorityIP", "SlaveOn", "PeriodTest") VALUES (2, 1, 'УСПД1', 1, true, '127.0.0.1:{STAND_PORT}', true, 1000);
INSERT INTO "Tepl"."Connect_cnt" (con_id, plc_id, typ_con_id, "Name", uspd_id) VALUES (12, 1, 0, 'Через УСПД', 1), (15, 1, 2, 'Через УСПД1', 2);
INSERT INTO "Tepl"."ConfigConnect_cnt" ("Conf_id", con_id, "Name", "TimeOutAnswer") SELECT i, i, 'Объект ' || i, 300 FROM generate_series(1, 19) i;
INSERT INTO "Tepl"."TypePropertyConnect" VALUES (1, 10, 'Port'), (2, 11, 'Port'), (3, 14, 'Port'), (4, 14, 'ClientID'), (5, 2, 'IPAdr'), (6, 2, 'nPort'),
    (7, 2, 'ServerMode'), (8, 19, 'RadioLinkPortMode'), (9, 19, 'RADIOLINKInfo.IP_Port'), (10, 4, 'IPAdr'), (11, 4, 'nPort'), (12, 6, 'IPEnd'),
    (13, 17, 'TCP.IPAdr'), (14, 17, 'TCP.nPort'), (15, 12, 'IPAdr'), (16, 12, 'nPort'), (17, 13, 'IPAdr'), (18, 13, 'nPort'),
    (19, 4, 'nPortMoxa'), (20, 17, 'TCP.ServerMode'), (21, 20, 'Lora_Orion_Net_point'),
    (22, 19, 'RADIOLINKInfo.Chirpstack_Point'), (23, 19, 'RADIOLINKInfo.Chirpstack_Login'), (24, 19, 'RADIOLINKInfo.Chirpstack_Password'),
    (25, 19, 'RADIOLINKInfo.Chirpstack_Application'), (26, 8, 'URL'),
    (27, 19, '_tcp_info.IPAdr'), (28, 19, '_tcp_info.nPort');
INSERT INTO "Tepl"."ProperConnect_cnt" VALUES (1, 1, '{UDP_PORT}'), (2, 2, '{NS2_PORT}'), (3, 3, '{HOOK_PORT}'), (3, 4, 'HOOK1'),
    (4, 5, '127.0.0.1'), (4, 6, '{TCPS_PORT}'), (4, 7, 'True'), (5, 8, 'HttpLora'), (5, 9, '{HTTP_PORT}'), (6, 10, '127.0.0.1'), (6, 11, '{STAND_PORT}'),
    (7, 12, '127.0.0.1:{STAND_PORT}'), (8, 13, '127.0.0.1'), (8, 14, '{STAND_PORT}'), (9, 15, '127.0.0.1'), (9, 16, '{STAND_PORT}'),
    (10, 17, '127.0.0.1'), (10, 18, '{STAND_PORT}'), (6, 19, '{STAND_PORT}'), (8, 20, 'False'),
    (13, 21, 'ws://127.0.0.1:{WS_PORT}/api?appid=7'), (5, 22, '127.0.0.1:{CHIRP_PORT}'), (5, 23, 'admin'), (5, 24, 'pw'), (5, 25, 'pulsar'),
    (14, 26, 'opc.tcp://127.0.0.1:{STAND_PORT}'), (17, 5, '127.0.0.1'), (17, 6, '{STAND_PORT}'), (17, 7, 'False'),
    (18, 8, 'HttpLora'), (18, 9, '{HTTP2_PORT}'), (18, 22, '127.0.0.1:{CHIRP_PORT}'), (18, 23, 'admin'), (18, 24, 'wrong'), (18, 25, 'pulsar'),
    (19, 8, 'TCPClient'), (19, 27, '127.0.0.1'), (19, 28, '{RADIO_PORT}');
INSERT INTO "Tepl"."Device_Property" VALUES (13, 23, '70B3D5');
INSERT INTO "Tepl"."Device_cnt" SELECT i, CASE i WHEN 2 THEN 187 ELSE 156 END, CASE WHEN i IN (5, 19) THEN '123456' ELSE '15' END, i FROM generate_series(1, 19) i;
INSERT INTO "Tepl"."PointRead" (prp_id, dev_id, pr_typ_id) SELECT i, i, CASE i WHEN 2 THEN 2 ELSE 1 END FROM generate_series(1, 19) i;
-- Current values every second; archive gap tasks for the UDP server's point (the receiver takes archive tasks, monthly)
-- and the Teleofis one (its device has archives only, daily), hourly ones for LoRa Orion and OPC UA
INSERT INTO "Tepl"."Task_cnt" ("PRP_ID", typ_task, "Period", mask) SELECT i, 1, 1000, 0 FROM generate_series(2, 19) i WHERE i NOT IN (11, 13, 14, 16, 17);
INSERT INTO "Tepl"."Task_cnt" ("PRP_ID", typ_task, hours, mask) VALUES (1, 4, date_trunc('month', now()) - interval '1 month', 0),
    (11, 3, current_date - 2, 0), (13, 2, date_trunc('hour', now()) - interval '3 hour', 0),
    (14, 2, date_trunc('hour', now()) - interval '6 hour', 0);
INSERT INTO "Tepl"."BDProperties" ("Name", "Value") VALUES ('HourlyLog', 'true'), ('DailyLog', 'true'), ('MonthlyLog', 'true');
