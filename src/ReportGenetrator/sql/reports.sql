-- Таблицы шаблонов отчетов, которые читает ReportPostGR1 (ReportGenetrator) сверх схемы src/Fensavo/sql/tepl.sql.
-- Выполняется после tepl.sql.

-- Атрибуты отображения колонок и групп - текст "ключ=значение;..." (стиль колонки отчета)
ALTER TABLE "Tepl"."ParametrRep_cnt" ALTER COLUMN "VisiblAtr" TYPE text;
ALTER TABLE "Tepl"."GroupParRep" ALTER COLUMN "VisiblAtr" TYPE text;

-- Вид значения колонки шаблона: type_data - ParameterType, skipNull - all/butfirst
CREATE TABLE "Tepl"."InfoViewParametrrep" (infv_id serial PRIMARY KEY, pat_id int NOT NULL, prrep_id int NOT NULL,
    type_data int, "AdditionProp" int, "AdditionProp2" int, "skipNull" text);

-- Формулы шаблона (итоги под отчетом) и их значения
CREATE TABLE "Tepl"."PatternFormula" (id_form serial PRIMARY KEY, pat_id int NOT NULL, "Name_id" text, "Formula" text, "Comment" text, "Order" int);
CREATE TABLE "Tepl"."PatternFormulaValue" (value_id serial PRIMARY KEY, formula_id int NOT NULL, "Name" text, type int,
    type_data int, data_id int, "LevelData" int, "AdditionProp" int, "AdditionProp2" int);

-- Шаблоны, выбранные для места (пусто - все шаблоны типа места)
CREATE TABLE "Tepl"."PlacePatterns" (plc_id int NOT NULL, id_option_place int NOT NULL);

-- Диапазоны аналитики: колонок шаблона и параметров мест
CREATE TABLE "Tepl"."AnaliticParametrRep" (prrep_id int NOT NULL, type int NOT NULL, range_id int NOT NULL);
CREATE TABLE "Tepl"."AnaliticParamRange" (prp_id int NOT NULL, range_id int NOT NULL);
