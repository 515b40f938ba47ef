// Пример: открывает редактор шаблонов отчётов так, как это делает программа-хозяин.
// Запуск из bin/: MONO_IOMAP=all MONO_PATH=. csharp -r:Obbelix.dll -r:Npgsql.dll -r:System.Data.dll -r:System.Windows.Forms.dll ../src/ConfigRep/example/configrep.csx
using System.Windows.Forms;
var connection = new Npgsql.NpgsqlConnection("Host=localhost;Port=5432;Username=webtep;Password=123;Database=configrep_try");
connection.Open();
var editor = new ConfigRep.fmEditorRep();
editor.Prepea(connection);
Application.Run(editor);
