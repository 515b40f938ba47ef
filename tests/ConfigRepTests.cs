/*
 * Drives the report template editor form from tests the way its host program does, each test on
 * its own database. The constructor runs configrep.sql, opens a connection, prepares and shows the
 * form, and then pumps messages until the background fill of the place-type filter arrives. Field
 * and Call reach private fields and handlers by reflection, Menu runs context-menu actions, and
 * Modal answers modal prompts from a timer. Assertions read the tree views and the property grid,
 * or query the database directly through Db. Two tests check Pattern and XmlSerialization without
 * the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ConfigRep;
using ConfigRep.DataObjects;
using Npgsql;
using ReportGenetrator;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// Редактор шаблонов отчетов, как его открывает программа-хозяин: new fmEditorRep(), Prepea(connection), Show.
    /// Каждый тест - своя база (ReportsDatabaseFixture: шаблоны 1-4 из reports_test.sql, и configrep.sql).
    /// </summary>
    public class ConfigRepTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every fact, so each test gets its own database.
        /// Dir holds the files that tests export.
        /// </summary>
        private readonly ReportsDatabaseFixture db = new ReportsDatabaseFixture();
        private readonly NpgsqlConnection connection;
        /// <summary>
        /// Field initializers run before the constructor body, so the form exists before it is
        /// bound to data by Prepea there.
        /// </summary>
        private readonly fmEditorRep form = new fmEditorRep();
        /// <summary>
        /// Holds the text of each message box that Modal answers, in the order shown. A box without
        /// a msgbox_text field adds null.
        /// </summary>
        private readonly List<string> messages = new List<string>();

        public ConfigRepTests()
        {
            // configrep.sql runs on top of the fixture's data before the form connects, so
            // everything the form loads already includes it.
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + db.Name,
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportsData", "configrep.sql")));
            connection = new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=" + db.Name);
            connection.Open();
            // Prepea gets the already open connection and must come before Show, the same order
            // the host program uses.
            form.Prepea(connection);
            form.Show();
            // Load заполняет фильтр через фоновый поток и BeginInvoke
            for (int i = 0; i < 100 && Field<ComboBox>("cbPlaceTypes").Items.Count == 0; i++)
            {
                // DoEvents lets queued BeginInvoke callbacks run on this thread. The loop gives up
                // after 100 passes of 50 ms (about 5 s) and carries on with whatever the combo
                // holds.
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // The form is closed and disposed before the connection it was prepared with is
            // closed, and the database fixture is disposed last.
            form.Close();
            form.Dispose();
            connection.Close();
            db.Dispose();
        }

        private T Field<T>(string name)
        {
            // GetField returns null for an unknown name, so a misspelt field ends in a
            // NullReferenceException. A wrong T throws InvalidCastException.
            return (T)typeof(fmEditorRep).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(form);
        }

        private object Call(string method, params object[] args)
        {
            // Only non-public instance methods are searched. Exceptions thrown inside the handler
            // arrive wrapped in TargetInvocationException.
            return typeof(fmEditorRep).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>Пункт контекстного меню узла, как после правого щелчка (TreeView_MouseDown кладет узел в Tag меню).</summary>
        private void Menu(string menu, string item, TreeNode node, string handler)
        {
            // The handler reads its target node from the menu's Tag, so the node must be stored
            // there before the click is simulated.
            Field<ContextMenuStrip>(menu).Tag = node;
            Call(handler, Field<ToolStripMenuItem>(item), EventArgs.Empty);
        }

        /// <summary>
        /// The tree views are fetched again on each access, so a test always sees the controls the
        /// form currently holds.
        /// </summary>
        private TreeView Patterns => Field<TreeView>("tvPatterns");
        private TreeView Scheme => Field<TreeView>("tvParameters");
        private TreeView Resources => Field<TreeView>("tvTreeRes");

        private TreeNode Select(string name)
        {
            // Only top-level templates and their direct children are searched, and the first match
            // by text wins. A missing name throws InvalidOperationException from First.
            TreeNode node = Patterns.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).First(n => n.Text == name);
            // Setting SelectedNode raises the tree's selection events. The tests rely on this
            // before reading pgPattern and the scheme tree.
            Patterns.SelectedNode = node;
            return node;
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            // Flattens the tree depth first in pre-order, each node before its subtree, in
            // collection order. The tests compare against these exact sequences.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        private object Db(string sql)
        {
            // Queries run on this test's database over a separate connection. count(*) arrives as
            // a long, hence 6L and 0L in the assertions.
            return TeplDatabaseFixture.Scalar(TeplDatabaseFixture.Server + "Database=" + db.Name, sql);
        }

        /// <summary>
        /// Выполняет действие, отвечая модальным окнам: MessageBox (текст - в messages) - answer,
        /// окну файла - путь file и кнопка Save/Open.
        /// </summary>
        private void Modal(Action action, DialogResult answer = DialogResult.No, string file = null)
        {
            // A form counts as handled only once, so a dialog still open on the next tick is not
            // answered twice.
            var handled = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread and keeps ticking while the action sits
            // inside a modal dialog's message loop. That is how the dialogs get answered.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Non-modal forms, the editor itself included, are skipped.
                    if (!f.Modal || !handled.Add(f)) continue;
                    var buttons = f.Controls.OfType<Button>().ToArray();
                    // A Save or Open button marks a file dialog. Any other modal form is treated
                    // as a message box.
                    var ok = buttons.FirstOrDefault(b => b.Text == "Save" || b.Text == "Open");
                    if (ok != null)
                    {
                        // The file-name box is the first combo whose text lacks "(*.", which
                        // excludes the file-type filter combo. First throws if no such combo
                        // exists.
                        f.Controls.OfType<ComboBox>().First(c => !c.Text.Contains("(*.")).Text = file;
                        ok.PerformClick();
                    }
                    else
                    {
                        // The text is read before the answer is set, because setting DialogResult
                        // closes a modal form.
                        messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f));
                        f.DialogResult = answer;
                    }
                }
            };
            timer.Start();
            // The timer is stopped and disposed even when the action throws, which the bad-file
            // import check depends on.
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
        }

        [Fact]
        public void Open_FillsFilterAndTemplatesAndShowsSelectedTemplate()
        {
            // The first entry is the no-filter item, followed by the two place types from the
            // data.
            Assert.Equal(new[] { BDConfigTepl.ConstField.cnstFiltersText, "Дом", "Квартира" },
                Field<ComboBox>("cbPlaceTypes").Items.Cast<PlaceTypeComboBoxItem>().Select(i => i.Name));
            // Template nodes must appear in pat_id order, the same order string_agg builds from
            // the table.
            Assert.Equal(Db("SELECT string_agg(\"Name\", ',' ORDER BY pat_id) FROM \"Tepl\".\"PaternRep_cnt\""),
                string.Join(",", Patterns.Nodes.Cast<TreeNode>().Select(n => n.Text)));

            Select("Ведомость");
            var pattern = (Pattern)Field<PropertyGrid>("pgPattern").SelectedObject;
            Assert.Equal("Ведомость", pattern.Name);
            Assert.Equal(ReportType.SimpleReport, pattern.pat_type);
            Assert.Equal("Квартира", pattern.ObjectTypes.ToString());
            // Scheme.Nodes[0] has two branches: the report scheme at index 0 and the formulas at
            // index 1. The scheme holds exactly one parameter group.
            TreeNode scheme = Scheme.Nodes[0].Nodes[0], group = scheme.Nodes.Cast<TreeNode>().Single(n => n.Tag is ParameterGroup);
            // Ordinal sorting makes the expected order independent of culture, with Latin names
            // before Cyrillic ones.
            Assert.Equal(new[] { "Q", "Q2", "V", "Дата", "Итог" }, group.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal));
            TreeNode q2 = group.Nodes.Cast<TreeNode>().Single(n => n.Text == "Q2");
            // The formula value under Q2 shows its name and carries the id of the resource
            // parameter it is bound to.
            Assert.Equal("A", q2.Nodes[0].Text);
            Assert.Equal(1, ((ParameterFormulValue)q2.Nodes[0].Tag).ParamResId);
            Assert.Equal(1, ((Parameter)group.Nodes.Cast<TreeNode>().Single(n => n.Text == "Q").Tag).ParamResId);
            Assert.Equal("ИтогоQ", Scheme.Nodes[0].Nodes[1].Nodes[0].Text);
            Assert.Equal("S1", Scheme.Nodes[0].Nodes[1].Nodes[0].Nodes[0].Text);
            // Group nodes are dropped and Distinct removes repeats, leaving the resource name
            // followed by its parameter names.
            Assert.Equal(new[] { "Тепло", "Q", "V" }, All(Resources.Nodes[0].Nodes).Where(n => !(n.Tag is ResourceGroup)).Select(n => n.Text).Distinct());
        }

        [Fact]
        public void CreateTemplate_GroupBoundColumnAndFormula_SavedAndReopened()
        {
            // The new template is selected at once, so its id is taken from the selected node.
            Call("tsiCreatePattern_Click", null, EventArgs.Empty);
            Assert.Equal(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_NEW_PATTERN_RR, Patterns.SelectedNode.Text);
            int id = ((Pattern)Patterns.SelectedNode.Tag).PatternId;

            // V is taken from the form's cached rows and added to the resource tree before it can
            // be bound.
            var v = Field<ReportGenetrator.Ds.ParametrResourseRow[]>("parametrResourseRowCache").Single(r => r.Name == "V");
            Call("addParameterResourceNode", v);
            TreeNode instRep = Scheme.Nodes[0].Nodes[0];
            // Adding a group on the scheme node, then a parameter in that group, creates the
            // column that the Space key binds below.
            Menu("cmsInstRep", "tsmiInstRepAddGroup", instRep, "tsmiAddParameterGroup_Click");
            Menu("cmsParameterGroup", "tsmiGroupAddParameter", instRep.Nodes[0], "tsmiAddParameter_Click");
            // Space: параметр ресурса слева привязывается к колонке справа
            Resources.SelectedNode = All(Resources.Nodes).Single(n => n.Text == "V");
            Scheme.SelectedNode = instRep.Nodes[0].Nodes[0];
            // The key handler is called directly with the scheme tree as sender, so the selections
            // in both trees must be set first.
            Call("TreeView_KeyDown", Scheme, new KeyEventArgs(Keys.Space));
            TreeNode formulas = Scheme.Nodes[0].Nodes[1];
            Menu("cmsFormulas", "tsmiAddFormula", formulas, "tsmiAddFormula_Click");
            // AddParameterFormula is checked to accept the text. The Formula property is then set
            // so the saved row holds it.
            Assert.True(form.AddParameterFormula(formulas.Nodes[0], "X*2"));
            ((PatternFormula)formulas.Nodes[0].Tag).Formula = "X*2";
            // Saving writes the edits. Reloading with -1 and reselecting by id then shows they
            // survived the round trip through the database.
            Call("saveToolStripMenuItem_Click", null, EventArgs.Empty);

            Call("LoadPatterns", -1);
            Patterns.SelectedNode = Patterns.Nodes.Cast<TreeNode>().Single(n => ((Pattern)n.Tag).PatternId == id);
            // After reopening, the path runs scheme branch, new group, first column.
            TreeNode column = Scheme.Nodes[0].Nodes[0].Nodes[0].Nodes[0];
            Assert.Equal(BDConfigTepl.ConstField.cnstNewParameterGroup, Scheme.Nodes[0].Nodes[0].Nodes[0].Text);
            Assert.Equal("Имя параметра", column.Text);
            Assert.Equal(v.ParamRes_id, ((Parameter)column.Tag).ParamResId);
            TreeNode formula = Scheme.Nodes[0].Nodes[1].Nodes[0];
            Assert.Equal("Формула1", formula.Text);
            Assert.Equal("X*2", ((PatternFormula)formula.Tag).Formula);
            // On reload, the formula's child node X is built from the formula text.
            Assert.Equal("X", formula.Nodes[0].Text);
            // All is not filtered here, so the exact sequence includes a node with empty text
            // between the resource and its parameter.
            Assert.Equal(new[] { "Тепло", "", "V" }, All(Resources.Nodes[0].Nodes).Select(n => n.Text));
        }

        [Fact]
        public void SqlEditor_OkKeepsTheSqlPart_CancelDoesNot()
        {
            Select("Каналы");
            var pattern = (Pattern)Field<PropertyGrid>("pgPattern").SelectedObject;
            // A known starting value lets the cancelled edit be told apart from the accepted one.
            pattern.Sql = "SELECT 1";
            PropertyDescriptor sql = TypeDescriptor.GetProperties(pattern)["Sql"];
            // This is the editor declared for the Sql property, opened the way a property grid
            // would open it.
            var editor = (UITypeEditor)sql.GetEditor(typeof(UITypeEditor));
            // Cancel runs first with false, then OK with true, so only the second edit may stick.
            foreach (var ok in new[] { false, true })
            {
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var sqlForm = Application.OpenForms.OfType<fmSqlEditor>().FirstOrDefault();
                    if (sqlForm == null) return;
                    // The timer stops itself once the editor is found, so each pass acts on one
                    // window only.
                    timer.Stop();
                    ((RichTextBox)typeof(fmSqlEditor).GetField("textedit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sqlForm)).Text = "SELECT " + ok;
                    ((Button)typeof(fmSqlEditor).GetField(ok ? "button1" : "button2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sqlForm)).PerformClick();
                };
                timer.Start();
                // EditValue blocks in the modal editor until the timer clicks a button. Its result
                // is written back through the property descriptor.
                sql.SetValue(pattern, editor.EditValue(null, null, sql.GetValue(pattern)));
                timer.Dispose();
            }
            // bool.ToString gives "True", so the accepted edit reads "SELECT True" and the
            // cancelled "SELECT False" left no trace.
            Assert.Equal("SELECT True", pattern.Sql);
            // Editing the SQL part leaves the template's comment unchanged.
            Assert.Equal("Каналы", pattern.Comment);
        }

        [Fact]
        public void DraftCopy_ChildTemplate_DeleteAndRemoveHierarchy()
        {
            Select("Ведомость");
            // Making a draft copy selects it, named with the draft prefix in front of the original
            // name.
            Call("tsmiChangeReportType_Click", null, EventArgs.Empty);
            Assert.Equal(BDConfigTepl.ConstField.cnstDraftCopy + "Ведомость", Patterns.SelectedNode.Text);
            int draft = ((Pattern)Patterns.SelectedNode.Tag).PatternId;
            // The copy gets its own six parameter rows while template 1 keeps its six, and the
            // formula value S1 is copied along with the formula.
            Assert.Equal(6L, Db("SELECT count(*) FROM \"Tepl\".\"ParametrRep_cnt\" WHERE pat_id = " + draft));
            Assert.Equal(6L, Db("SELECT count(*) FROM \"Tepl\".\"ParametrRep_cnt\" WHERE pat_id = 1"));
            Assert.Equal("S1", Db("SELECT v.\"Name\" FROM \"Tepl\".\"PatternFormulaValue\" v JOIN \"Tepl\".\"PatternFormula\" f ON f.id_form = v.formula_id WHERE f.pat_id = " + draft));

            Select("Каналы");
            // After the status change, Каналы has a child whose parent_pat_id is 2.
            Call("tsmiChangeStatus_Click", null, EventArgs.Empty);
            TreeNode child = Patterns.Nodes.Cast<TreeNode>().Single(n => n.Text == "Каналы").Nodes[0];
            Assert.Equal(2, ((Pattern)child.Tag).parent_pat_id);

            TreeNode node = Select(BDConfigTepl.ConstField.cnstDraftCopy + "Ведомость");
            // Answering No keeps the draft row. Answering Yes removes both the template and its
            // parameter rows.
            Modal(() => Menu("cmsPattern", "tsmiPatternDelete", node, "tsmiPatternDelete_Click"), DialogResult.No);
            Assert.Equal(1L, Db("SELECT count(*) FROM \"Tepl\".\"PaternRep_cnt\" WHERE pat_id = " + draft));
            Modal(() => Menu("cmsPattern", "tsmiPatternDelete", node, "tsmiPatternDelete_Click"), DialogResult.Yes);
            Assert.Equal(0L, Db("SELECT count(*) FROM \"Tepl\".\"PaternRep_cnt\" WHERE pat_id = " + draft));
            Assert.Equal(0L, Db("SELECT count(*) FROM \"Tepl\".\"ParametrRep_cnt\" WHERE pat_id = " + draft));
            // Both delete attempts show the same question, so Distinct leaves a single entry.
            Assert.Equal(new[] { ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_Question_Delete_Pattern }, messages.Distinct());

            // Clearing the list means the next check sees only the hierarchy command's message.
            messages.Clear();
            Select("Текущие");
            // For this template the command only reports that no tree nodes exist, and OK
            // dismisses that report.
            Modal(() => Call("удалитьЛишниеСвязиToolStripMenuItem_Click", null, EventArgs.Empty), DialogResult.OK);
            Assert.Equal(new[] { ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_TreesNodesDoNotExist }, messages);
        }

        [Fact]
        public void ExportSelected_ImportBack_ClearAndImport()
        {
            // The export is written into the database fixture's folder.
            string file = Path.Combine(db.Dir, "Ведомость.xml");
            Select("Ведомость");
            // Modal types the path into the save dialog and presses Save.
            Modal(() => Menu("cmsPattern", "tsmiPatternExportSelected", Patterns.SelectedNode, "tsmiExportSelected_Click"), file: file);
            string xml = File.ReadAllText(file);
            Assert.StartsWith("<ArrayOfPattern>", xml);
            // The XML includes nested parameters, as the Q2 name shows.
            Assert.Contains("<Name>Q2</Name>", xml);

            // "Экспортировать все" у этого пункта - импорт в выбранный шаблон
            Select("Каналы");
            Modal(() => Menu("cmsPattern", "tsmiPatternImportFiltered", Patterns.SelectedNode, "tsmiAddFilteredFromXML_Click"), file: file);
            // Importing into Каналы keeps its name but brings in the six parameters of the
            // exported template.
            Assert.Equal("Каналы", Db("SELECT \"Name\" FROM \"Tepl\".\"PaternRep_cnt\" WHERE pat_id = 2"));
            Assert.Equal(6L, Db("SELECT count(*) FROM \"Tepl\".\"ParametrRep_cnt\" WHERE pat_id = 2"));

            // A file that is not a template export deletes nothing
            string bad = Path.Combine(db.Dir, "bad.xml");
            File.WriteAllText(bad, "not xml");
            // The template count is taken first so the failed import can be shown to have deleted
            // nothing.
            object count = Db("SELECT count(*) FROM \"Tepl\".\"PaternRep_cnt\"");
            // A file that is not XML makes the clear-and-import command throw. OK answers any
            // prompt along the way.
            Assert.ThrowsAny<Exception>(() => Modal(() => Menu("cmsPattern", "tsmiPatternClearImport", Patterns.SelectedNode, "tsmiImportEdsSchema_Click"), DialogResult.OK, bad));
            Assert.Equal(count, Db("SELECT count(*) FROM \"Tepl\".\"PaternRep_cnt\""));

            // Clear-and-import with the real file leaves only the imported template, both in the
            // tree and in the table.
            Modal(() => Menu("cmsPattern", "tsmiPatternClearImport", Patterns.SelectedNode, "tsmiImportEdsSchema_Click"), DialogResult.OK, file);
            Assert.Equal(new[] { "Ведомость" }, Patterns.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(1L, Db("SELECT count(*) FROM \"Tepl\".\"PaternRep_cnt\""));
            // импорт ставит группу "Схема отчета" над колонками; "Убрать лишнюю иерархию" ее снимает
            Select("Ведомость");
            TreeNode instRep = Scheme.Nodes[0].Nodes[0];
            // After import, the scheme holds a single group with the constant scheme name wrapping
            // the columns.
            Assert.Equal(BDConfigTepl.ConstField.cnstTreeInstRep, instRep.Nodes.Cast<TreeNode>().Single().Text);
            Call("удалитьЛишниеСвязиToolStripMenuItem_Click", null, EventArgs.Empty);
            // Once the command has run, the parameter group sits directly under the scheme again,
            // with its five columns and Q's binding.
            TreeNode group = instRep.Nodes.Cast<TreeNode>().Single(n => n.Tag is ParameterGroup);
            Assert.Equal(new[] { "Q", "Q2", "V", "Дата", "Итог" }, group.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal));
            Assert.Equal(1, ((Parameter)group.Nodes.Cast<TreeNode>().Single(n => n.Text == "Q").Tag).ParamResId);
            Assert.Equal("ИтогоQ", Scheme.Nodes[0].Nodes[1].Nodes[0].Text);
        }

        [Fact]
        public void Pattern_CommentAndSqlShareTheCommentColumn()
        {
            var pattern = new Pattern();
            // A new template reports an empty SQL part.
            Assert.Equal(string.Empty, pattern.Sql);
            pattern.Comment = "Отчет";
            // Comment and SQL share row.Comment. A comment on its own is stored with the separator
            // after it, so "Отчет" becomes "Отчет" followed by the separator.
            Assert.Equal("Отчет" + SqlPatterns.CommentSeparator, pattern.row.Comment);
            pattern.Sql = "SELECT 1" + SqlPatterns.CommentSeparator + "\nFROM t";
            pattern.Comment = "Отчет 2";
            // Even an SQL text that contains the separator comes back whole after the comment
            // changes, and the comment stays separate.
            Assert.Equal("SELECT 1" + SqlPatterns.CommentSeparator + "\nFROM t", pattern.Sql);
            Assert.Equal("Отчет 2", pattern.Comment);
        }

        [Fact]
        public void XmlSerialization_RoundTripWithoutDeclaration()
        {
            // The initializer sets every part the round trip is checked on, including a
            // non-default report type.
            var pattern = new Pattern { Name = "Ведомость", Comment = "Квартиры", Sql = "SELECT 1", pat_type = ReportType.DetailedReport };
            var group = new ParameterGroup { Name = "Показания" };
            group.Parameters = new[] { new Parameter { Name = "Q", ParamResId = 3 } };
            pattern.ParameterGroups = new[] { group };
            pattern.Formulas = new[] { new PatternFormula("Итого") { Formula = "A+B" } };
            // The output starts with the root element, so no XML declaration comes before it.
            string xml = XmlSerialization.ToXml(new[] { pattern });
            Assert.StartsWith("<ArrayOfPattern>", xml);

            // All values are compared as one array, so a mismatch shows the whole set at once.
            var back = ((Pattern[])XmlSerialization.FromXml(xml, typeof(Pattern[])))[0];
            Assert.Equal(new object[] { "Ведомость", "Квартиры", "SELECT 1", ReportType.DetailedReport, "Показания", "Q", 3, "Итого", "A+B" },
                new object[] { back.Name, back.Comment, back.Sql, back.pat_type, back.ParameterGroups[0].Name, back.ParameterGroups[0].Parameters[0].Name,
                    back.ParameterGroups[0].Parameters[0].ParamResId, back.Formulas[0].Name_id, back.Formulas[0].Formula });
        }
    }
}
