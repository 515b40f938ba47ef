-- Данные тестов отчетов: дом 1 с квартирой 2, параметры Q и V квартиры, архивы, два шаблона.
INSERT INTO "Tepl"."PlaceTyp_cnt" (typ_id, "Name") VALUES (1, 'Дом'), (2, 'Квартира');
INSERT INTO "Tepl"."Places_cnt" (plc_id, place_id, typ_id, "Name") VALUES (1, 0, 1, 'ул. Ленина, 5'), (2, 1, 2, '12');
INSERT INTO "Tepl"."PropTypPlc" (prop_id, typ_id, "Name") VALUES (20, 2, 'Водознак');
INSERT INTO "Tepl"."PropPlc_cnt" (plc_id, prop_id, "ValueProp") VALUES (2, 20, '7001');
INSERT INTO "Tepl"."Resourse_cnt" (res_id, "Name") VALUES (1, 'Тепло');
INSERT INTO "Tepl"."ParametrResourse" ("ParamRes_id", res_id, "Name") VALUES (1, 1, 'Q'), (2, 1, 'V');
INSERT INTO "Tepl"."ParamResPlc_cnt" (prp_id, plc_id, "ParamRes_id") VALUES (1, 2, 1), (2, 2, 2);
-- Суточные за 1-3 марта, часовые 1 марта 0-2 ч, месячные январь-февраль, текущее Q
INSERT INTO "Tepl"."DataArchiveTable" (prp_id, typ_arh, "DateValue", "DataValue") VALUES
    (1, 2, '2024-03-01', 1.5), (1, 2, '2024-03-02', 2.5), (1, 2, '2024-03-03', 3),
    (2, 2, '2024-03-01', 10), (2, 2, '2024-03-03', 30),
    (1, 1, '2024-03-01 00:00', 0.25), (1, 1, '2024-03-01 01:00', 0.5), (1, 1, '2024-03-01 02:00', 0.75),
    (1, 3, '2024-01-01', 40), (1, 3, '2024-02-01', 50), (1, 0, '2024-03-03 12:00', 3.2);

-- Шаблон 1: простой отчет; колонка 5 - формула A*2 по Q, итог ИтогоQ - сумма Q
INSERT INTO "Tepl"."PaternRep_cnt" (pat_id, "Name", "Comment", pat_type, pat_file, htmlpat_file, txt_export)
    VALUES (1, 'Ведомость', 'Ведомость квартиры', 4, 'rep.xlsx', 'rep.html', 'CSV (разделитель - запятая)');
INSERT INTO "Tepl"."PaternToPlc" (pat_id, typ_id) VALUES (1, 2);
INSERT INTO "Tepl"."GroupParRep" (gr_id, pat_id, parent_gr, "Name", "fSort") VALUES (1, 1, 0, 'Показания', 1);
INSERT INTO "Tepl"."ParametrRep_cnt" (prrep_id, pat_id, gr_id, "Name", "Formula", "VisiblAtr", "fSort") VALUES
    (1, 1, NULL, 'Место', NULL, 'forall=vhod;textclassifier=1;dbf_caption=PLACE;dbf_type=character(30)', 0),
    (2, 1, 1, 'Дата', NULL, 'forall=vhod;textclassifier=2;dbf_caption=DT;dbf_type=date', 1),
    (3, 1, 1, 'Q', NULL, 'forall=sum;textclassifier=3;dbf_caption=Q;dbf_type=numeric(10|3)', 2),
    (4, 1, 1, 'V', NULL, 'forall=vhod;textclassifier=4;dbf_caption=V;dbf_type=numeric(10|3)', 3),
    (5, 1, 1, 'Q2', 'A*2', 'OnFormul=True;forall=sum;textclassifier=5;dbf_caption=Q2;dbf_type=numeric(10|3)', 4),
    (6, 1, 1, 'Итог', '+', 'forall=vhod;textclassifier=6;dbf_caption=ITOG;dbf_type=character(2)', 5);
INSERT INTO "Tepl"."InfoViewParametrrep" (pat_id, prrep_id, type_data) VALUES (1, 1, 7), (1, 2, 9), (1, 3, 0), (1, 4, 0), (1, 5, 0), (1, 6, 47);
INSERT INTO "Tepl"."ElToPR_Rep" (prrep_id, pat_id, "ParamRes_id") VALUES (3, 1, 1), (4, 1, 2), (50, 1, 1);
INSERT INTO "Tepl"."FormulValue" (pat_id, prrep_id, pr_id, "Name", type_data) VALUES (1, 5, 50, 'A', 0);
INSERT INTO "Tepl"."PatternFormula" (id_form, pat_id, "Name_id", "Formula", "Order") VALUES (1, 1, 'ИтогоQ', 'S1', 1);
INSERT INTO "Tepl"."PatternFormulaValue" (formula_id, "Name", type, type_data, data_id, "LevelData") VALUES (1, 'S1', 1, 0, 1, 1);

-- Шаблон 2: запрос задан в шаблоне (колонки канала для XML)
INSERT INTO "Tepl"."PaternRep_cnt" (pat_id, "Name", "Comment", pat_type) VALUES (2, 'Каналы', 'Каналы<!SQL>
SELECT ''ГВС'' AS "FIELD0", p."Name" AS "FIELD1", prp.prp_id AS "FIELD2", r."Name" AS "FIELD3",
    count(a."DataValue")::text AS "FIELD4", sum(a."DataValue") AS "FIELD5", max(a."DataValue") AS "FIELD6"
FROM "Tepl"."ParamResPlc_cnt" prp JOIN "Tepl"."Places_cnt" p ON p.plc_id = prp.plc_id
JOIN "Tepl"."ParametrResourse" r ON r."ParamRes_id" = prp."ParamRes_id"
JOIN "Tepl"."DataArchiveTable" a ON a.prp_id = prp.prp_id
WHERE prp.plc_id = <!PLACE> AND a.typ_arh = <!TYPE_A> AND a."DateValue" BETWEEN <!DATE_S> AND <!DATE_E>
GROUP BY p."Name", prp.prp_id, r."Name" ORDER BY prp.prp_id', 12);
INSERT INTO "Tepl"."PaternToPlc" (pat_id, typ_id) VALUES (2, 2);
INSERT INTO "Tepl"."GroupParRep" (gr_id, pat_id, parent_gr, "Name", "fSort") VALUES (2, 2, 0, 'Канал', 1);
INSERT INTO "Tepl"."ParametrRep_cnt" (prrep_id, pat_id, gr_id, "Name", "VisiblAtr", "fSort")
    SELECT 10 + n, 2, 2, 'К' || n, 'forall=vhod;textclassifier=' || n, n FROM generate_series(0, 6) n;
-- Шаблон 3: текущие значения
INSERT INTO "Tepl"."PaternRep_cnt" (pat_id, "Name", pat_type) VALUES (3, 'Текущие', 6);
INSERT INTO "Tepl"."PaternToPlc" (pat_id, typ_id) VALUES (3, 2);
-- Шаблон 4: правила строк: V пуст - строка пропускается (skipNull all), итог Q взвешен по V, итог V "max"; без текстового экспорта; формат даты
INSERT INTO "Tepl"."PaternRep_cnt" (pat_id, "Name", pat_type, txt_export) VALUES (4, 'Правила', 4, 'NumberingColumns');
INSERT INTO "Tepl"."GroupParRep" (gr_id, pat_id, parent_gr, "Name", "fSort") VALUES (4, 4, 0, 'Показания', 1);
INSERT INTO "Tepl"."ParametrRep_cnt" (prrep_id, pat_id, gr_id, "Name", "VisiblAtr", "fSort") VALUES
    (41, 4, NULL, 'Место', 'forall=vhod', 0), (42, 4, 4, 'Дата', 'forall=vhod;FormatValue=yyyy-MM-dd', 1),
    (43, 4, 4, 'Q', 'forall=weigth|FIELD3', 2), (44, 4, 4, 'V', 'forall=max', 3);
INSERT INTO "Tepl"."InfoViewParametrrep" (pat_id, prrep_id, type_data, "skipNull") VALUES (4, 41, 7, NULL), (4, 42, 9, NULL), (4, 43, 0, NULL), (4, 44, 0, 'ALL');
INSERT INTO "Tepl"."ElToPR_Rep" (prrep_id, pat_id, "ParamRes_id") VALUES (43, 4, 1), (44, 4, 2);
-- Шаблон 5: формула колонки с переменной без значения
INSERT INTO "Tepl"."PaternRep_cnt" (pat_id, "Name", pat_type) VALUES (5, 'Ошибка', 4);
INSERT INTO "Tepl"."ParametrRep_cnt" (prrep_id, pat_id, gr_id, "Name", "Formula", "VisiblAtr", "fSort") VALUES
    (51, 5, NULL, 'Место', NULL, '', 0), (52, 5, NULL, 'Q3', 'B+1', 'OnFormul=True', 1);
INSERT INTO "Tepl"."InfoViewParametrrep" (pat_id, prrep_id, type_data) VALUES (5, 51, 7), (5, 52, 0);
-- id заданы явно: счетчики - за ними
DO $$ DECLARE r record; BEGIN FOR r IN SELECT table_name t, column_name c FROM information_schema.columns
    WHERE table_schema = 'Tepl' AND column_default LIKE 'nextval%' LOOP
    EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), (SELECT coalesce(max(%I), 0) + 1 FROM "Tepl".%I), false)',
        '"Tepl".' || quote_ident(r.t), r.c, r.c, r.t); END LOOP; END $$;
