-- Таблицы и колонки редактора шаблонов отчетов (ConfigRep) сверх src/Fensavo/sql/tepl.sql и src/ReportGenetrator/sql/reports.sql.
-- Выполняется после них.

-- Группа параметров ресурса и единица измерения параметра
ALTER TABLE "Tepl"."ParametrResourse" ADD COLUMN "NameGroup" text, ADD COLUMN "Mes_id" int;

-- Дополнительные свойства переменных формул колонок
ALTER TABLE "Tepl"."FormulValue" ADD COLUMN "AdditionProp" int, ADD COLUMN "AdditionProp2" int;

-- Аналитические диапазоны: at_type - 0 договорные, 1 пользовательские, 2 метрологические
CREATE TABLE "Tepl"."AnaliticRange" (analytic_range_id serial PRIMARY KEY, name text, at_type int NOT NULL);
