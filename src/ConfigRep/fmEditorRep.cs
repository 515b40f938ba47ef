/*
 * Edits report patterns held in a database through a ReportPostGR1 manager: the left pane lists
 * patterns filtered by place type, and the right pane shows the selected pattern's resource
 * prototype tree (tvTreeRes) and its parameter and formula tree (tvParameters), each with its own
 * PropertyGrid. Prepea must run before the form loads, because every handler goes through
 * reportManager. Selecting a pattern rebuilds both trees from database rows. Edits only change the
 * Tag objects of tree nodes and set the pattern's changed flag, and StorePattern later walks the
 * trees to write rows, delete those no longer present and rewrite bindings and formulas. XML
 * export and import reuse the same tree-building and storing code, passing whole patterns through
 * the visible trees.
 */
using ReportGenetrator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ConfigRep.DataObjects;
using ELW.Library.Math.Expressions;
using ELW.Library.Math.Tools;
using ConfigRep.DataObjcts;
using Ds = ReportGenetrator.Ds;

namespace ConfigRep {
    /// <summary>
    /// The trees are the working copy of the selected pattern: node Tags hold the model objects,
    /// and almost every handler reads tvPatterns.SelectedNode.Tag as a Pattern, so a pattern node
    /// must be selected before any edit or save handler runs.
    /// </summary>
    public class fmEditorRep : Form {
        private PatternParameterResource[] parameterResourceCache = new PatternParameterResource[0];
        /// <summary>
        /// Holds every parameter resource row. InitializePlaceTypeFilterCombo loads it, and the
        /// lazy resource menus and the add handlers read it to offer and insert parameter
        /// resources.
        /// </summary>
        private Ds.ParametrResourseRow[] parametrResourseRowCache = new Ds.ParametrResourseRow[0];
        /// <summary>
        /// Holds every resource row, loaded with the cache above. addParameterResourceNode looks up
        /// a row's res_id here and expects to find it.
        /// </summary>
        private Ds.Resourse_cntRow[] resourceCache = new Ds.Resourse_cntRow[0];
        /// <summary>
        /// Holds the place type rows behind the filter combo. tvPatterns_AfterSelect uses it to
        /// prefix property labels with a place type name.
        /// </summary>
        private Ds.PlaceTyp_cntRow[] placeTypeCache = new Ds.PlaceTyp_cntRow[0];
        /// <summary>
        /// Holds the analytic range table from GetAnaliticRanges, which LoadPatterns refreshes. The
        /// same table instance is handed to every Pattern and to every Parameter built in
        /// AddTreeNode.
        /// </summary>
        private DataTable AnaliticRangesCache = new DataTable();
        /// <summary>
        /// Created in Prepea. Every load, store and delete in this form goes through it.
        /// </summary>
        private ReportPostGR1 reportManager;
        /// <summary>
        /// Remembers the parameter-side node painted by hover, so the next mouse move can restore
        /// its colour.
        /// </summary>
        private TreeNode highlightedParameterNode;
        /// <summary>
        /// Remembers the resource-side node painted by hover, so the next mouse move can restore
        /// its colour.
        /// </summary>
        private TreeNode highlightedResourceNode;
        /// <summary>
        /// Set with the node below when Space binds a parameter to a resource. TreeView_KeyUp uses
        /// both to restore the two selections, then clears them.
        /// </summary>
        private TreeNode sourceParameterResourceSelectedNode;
        private TreeNode targetParameterResourceSelectedNode;
        private System.ComponentModel.IContainer components;
        private SplitContainer scMain;
        private SplitContainer scRight;
        private SplitContainer scPatterns;
        private SplitContainer scResources;
        private SplitContainer scParameters;
        private TreeView tvTreeRes;
        private TreeView tvPatterns;
        private PropertyGrid pgPattern;
        private PropertyGrid pgTreeRes;
        private PropertyGrid pgParameters;
        private MenuStrip menuStrip;
        private ToolStripMenuItem tsmiExport;
        private Label lblResources;
        private ComboBox cbPlaceTypes;
        private Label lblPlaceTypes;
        private Label lblPatterns;
        private Label lblParameters;
        private ToolStripMenuItem tsmiExportToClients;
        private ToolStripMenuItem tsmiExportAllXml;
        private ToolStripMenuItem tsmiExportSelectedOld;
        private ToolStripMenuItem tsmiImport;
        private ToolStripMenuItem tsmiImportOld;
        private ToolStripMenuItem tsmiImportXml;
        private ToolStripMenuItem tsmiUpdate;
        private ToolStripMenuItem tsmiUpdateResources;
        private ToolStripMenuItem tsmiUpdateDeleteOld;
        private ContextMenuStrip cmsParameterGroup;
        private ToolStripMenuItem tsmiGroupAddParameter;
        private ToolStripMenuItem tsmiGroupDelete;
        private ToolStripMenuItem tsmiGroupAddGroup;
        private ContextMenuStrip cmsParameter;
        private ToolStripMenuItem tsmiParameterDelete;
        private ContextMenuStrip cmsInstRep;
        private ToolStripMenuItem tsmiInstRepAddParameter;
        private ContextMenuStrip cmsPattern;
        private ToolStripMenuItem tsmiPatternSave;
        private ToolStripMenuItem tsmiPatternStatus;
        private ToolStripMenuItem tsmiPatternDraftCopy;
        private ToolStripMenuItem tsmiPatternDelete;
        private ToolStripMenuItem tsmiInstRepAddGroup;
        private ToolStripMenuItem tsmiPatternCreate;
        private ContextMenuStrip cmsTreeRes;
        public TreeView tvParameters;
        private ContextMenuStrip cmsFormulas;
        private ToolStripMenuItem tsmiAddFormula;
        private ContextMenuStrip cmsFormula;
        private ToolStripMenuItem tsmiFormulaDelete;
        private ContextMenuStrip cmsWhiteAreaClick;
        private ToolStripMenuItem tsmiWhiteCreatePattern;
        private ToolStripMenuItem tsmiParameterBindClear;
        private ToolStripMenuItem tsmiPatternImportExport;
        private ToolStripMenuItem tsmiPatternExportSelected;
        private ToolStripMenuItem tsmiPatternImportFiltered;
        private ToolStripMenuItem tsmiPatternExportAll;
        private ToolStripMenuItem tsmiPatternClearImport;
        private ToolStripMenuItem tsmiWhiteImportExport;
        private ToolStripMenuItem tsmiWhiteExportAll;
        private ToolStripMenuItem tsmiWhiteClearImport;
        private ToolStripMenuItem tsmiWhiteRefresh;
        private ContextMenuStrip cmsFormulaValue;
        private ToolStripMenuItem tsmiFormulaValueBindClear;
        private ToolStripMenuItem tsmiRemoveHierarchy;
        /// <summary>
        /// Restarted when a drag begins. TvParameters_DragDrop reads the elapsed time to choose
        /// between dropping into a group and dropping beside the target.
        /// </summary>
        private Stopwatch dragWatch = new Stopwatch();


        /// <summary>
        /// Drag-and-drop handlers are attached here, not in InitializeComponent. AllowDrop on
        /// tvParameters is set there, so both are needed for dragging to work.
        /// </summary>
        public fmEditorRep() {
            InitializeComponent();
            tvParameters.DragDrop += TvParameters_DragDrop;
            tvParameters.ItemDrag += TvParameters_ItemDrag;
            tvParameters.DragOver += TvParameters_DragOver;
        }

        /// <summary>
        /// Must be called before the form is shown, because the Load handler and every later
        /// handler use reportManager. It always returns true.
        /// </summary>
        public bool Prepea(IDbConnection connection) {
            reportManager = new ReportPostGR1(connection, null);
            return true;
        }

        /// <summary>
        /// A placeType of -1 loads the unfiltered list, matching the first combo item. The tree has
        /// two levels: root rows with a null parent_pat_id, each with the rows whose parent_pat_id
        /// equals the root's pat_id. A row whose parent is itself a child matches no root and is
        /// not shown. Children keep the order of the returned data, and the inner scan makes the
        /// cost grow with the square of the row count.
        /// </summary>
        private void LoadPatterns(int placeType) {
            Ds.PaternRep_cntRow[] data;
            if (placeType == -1) {
                data = reportManager.LoadReportList();
            } else {
                data = reportManager.LoadReportList(placeType);
            }
            // The ranges are fetched before the tree is cleared. If the call returns null, the
            // previous nodes stay as they were.
            AnaliticRangesCache = reportManager.GetAnaliticRanges();
            if (AnaliticRangesCache == null) {
                return;
            }
            tvPatterns.BeginUpdate();
            tvPatterns.Nodes.Clear();
            foreach (Ds.PaternRep_cntRow dr in data) {
                if (dr.Isparent_pat_idNull()) {
                    TreeNode row = new TreeNode();
                    row.Text = dr.Name;
                    Pattern pattern = new Pattern(dr);
                    // Every pattern, root or child, shares the same range table instance.
                    pattern.AnaliticRanges = AnaliticRangesCache;
                    row.Tag = pattern;
                    row.ContextMenuStrip = cmsPattern;
                    foreach (Ds.PaternRep_cntRow dr1 in data) {
                        // Children are found by scanning the whole list again for each root.
                        if (!dr1.Isparent_pat_idNull() && dr1.parent_pat_id == dr.pat_id) {
                            TreeNode grow = new TreeNode();
                            grow.Text = dr1.Name;
                            grow.Tag = new Pattern(dr1);
                            (grow.Tag as Pattern).AnaliticRanges = AnaliticRangesCache;
                            grow.ContextMenuStrip = cmsPattern;
                            row.Nodes.Add(grow);
                        }
                    }
                    tvPatterns.Nodes.Add(row);
                }
            }
            tvPatterns.EndUpdate();
        }

        /// <summary>
        /// The first combo item, with TypeId -1, stands for "no filter". Setting SelectedIndex to 0
        /// raises SelectedIndexChanged, which calls LoadPatterns(-1) right away. The resource
        /// caches are only filled after that first load, so the pattern list never depends on them;
        /// only the tvTreeRes menus read them later.
        /// </summary>
        public void InitializePlaceTypeFilterCombo() {
            placeTypeCache = reportManager.GetPlaceTypes();
            cbPlaceTypes.BeginUpdate();
            PlaceTypeComboBoxItem item0 = new PlaceTypeComboBoxItem() { TypeId = -1, Name = BDConfigTepl.ConstField.cnstFiltersText };
            cbPlaceTypes.Items.Add(item0);
            foreach (Ds.PlaceTyp_cntRow dr in placeTypeCache) {
                PlaceTypeComboBoxItem item = new PlaceTypeComboBoxItem() { TypeId = dr.typ_id, Name = dr.Name };
                cbPlaceTypes.Items.Add(item);
            }
            cbPlaceTypes.EndUpdate();
            cbPlaceTypes.SelectedIndex = 0;
            // A null id filter is passed, and the result is stored as the full resource list that
            // the add menus use.
            resourceCache = reportManager.GetResources(null);
            parametrResourseRowCache = reportManager.GetParameterResources(null);
        }

        /// <summary>
        /// Runs on the background thread started in fmEditorRep_Load. BeginInvoke only posts
        /// InitializePlaceTypeFilterCombo to the UI thread that owns the combo, so the database
        /// calls and control updates run there after Load returns and the thread ends at once.
        /// </summary>
        private void InitializePlaceTypeFilterComboAsync() {
            cbPlaceTypes.BeginInvoke(new MethodInvoker(InitializePlaceTypeFilterCombo));
        }

        /// <summary>
        /// The three grids are cleared because their objects belong to the pattern list that is
        /// about to be replaced. The cast needs every combo item to be a PlaceTypeComboBoxItem,
        /// which InitializePlaceTypeFilterCombo guarantees.
        /// </summary>
        private void cbPlaceTypes_SelectedIndexChanged(object sender, EventArgs e) {
            pgPattern.SelectedObject = null;
            pgTreeRes.SelectedObject = null;
            pgParameters.SelectedObject = null;
            LoadPatterns(((PlaceTypeComboBoxItem)cbPlaceTypes.SelectedItem).TypeId);
        }

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive.
        /// </summary>
        private void fmEditorRep_Load(object sender, EventArgs e) {
            new Thread(new ThreadStart(InitializePlaceTypeFilterComboAsync)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs while the outgoing pattern is still SelectedNode. Answering Yes stores it;
        /// answering No rereads its row and replaces the Tag with a fresh Pattern, which drops
        /// unsaved property edits. In both cases AfterSelect for the new node then rebuilds both
        /// trees from the database, so unsaved tree edits are lost when No is chosen.
        /// </summary>
        private void tvPatterns_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            if (tvPatterns.SelectedNode != null && ((Pattern)tvPatterns.SelectedNode.Tag).changed) {
                if (MessageBox.Show(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_Store_changed, ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_Attention, MessageBoxButtons.YesNo) == DialogResult.Yes) {
                    // StorePattern reads tvPatterns.SelectedNode, which during BeforeSelect is
                    // still the node being left, so the outgoing pattern is the one written.
                    StorePattern();
                    ((Pattern)tvPatterns.SelectedNode.Tag).changed = false;
                } else {
                    // Релоадим нод выделенный.... ну или старый
                    Ds.PaternRep_cntRow row = reportManager.LoadReport(((Pattern)tvPatterns.SelectedNode.Tag).PatternId);
                    // Only the node's text and Tag are refreshed. The right-hand trees are rebuilt
                    // by AfterSelect.
                    tvPatterns.SelectedNode.Text = row.Name;
                    tvPatterns.SelectedNode.Tag = new Pattern(row);
                }
            }
        }

        /// <summary>
        /// Fills the pattern's type choices and the static label dictionaries, then rebuilds
        /// tvTreeRes as pattern, resource, group, parameter resource, and tvParameters as pattern
        /// root with two children: the InstRep group node first and the formulas node second. Other
        /// methods reach these by position: tvParameters.Nodes[0].Nodes[0] is the InstRep node and
        /// Nodes[1] is the formulas node, so this order must be kept. A node whose Tag is null,
        /// such as an import placeholder, returns early with the old trees still shown.
        /// </summary>
        private void tvPatterns_AfterSelect(object sender, TreeViewEventArgs e) {
            Pattern pattern = (Pattern)e.Node.Tag;

            if (pattern == null) {
                return;
            }
            // The report type is taken from the stored row each time, so the property grid shows
            // the saved value.
            pattern.pat_type = (ReportType)pattern.row.pat_type;
            // Every real place type from the combo is offered. The -1 filter item is skipped, and
            // ContainsKey keeps repeated selections from adding duplicates.
            foreach (PlaceTypeComboBoxItem ptcbi in cbPlaceTypes.Items) {
                if (ptcbi.TypeId >= 0) {
                    if (!pattern.ObjectTypes.AllObjects.ContainsKey(ptcbi.TypeId)) {
                        pattern.ObjectTypes.AllObjects.Add(ptcbi.TypeId, ptcbi.Name);
                    }
                }
            }
            // Types already linked in the database are marked as selected, and the Contains check
            // keeps repeats out.
            foreach (Ds.PaternToPlcRow dr in reportManager.GetPaternToPlc(pattern.PatternId)) {
                if (!pattern.ObjectTypes.SelectedTypes.Contains(dr.typ_id)) {
                    pattern.ObjectTypes.SelectedTypes.Add(dr.typ_id);
                }
            }
            pgPattern.SelectedObject = pattern;
            pgTreeRes.SelectedObject = null;
            pgParameters.SelectedObject = null;
            // Если еще не были загружены прототипы пропертей и типов объектов
            if (ParameterTypeConverter.LabelsByCode.Count == 0) {
                Ds.PropTypPlcRow[] ptpDt = reportManager.GetPropTypPlc();
                for (int i = 0; i < ptpDt.Length; i++) {
                    Ds.PropTypPlcRow ptpr = ptpDt[i];
                    // Each property row's typ_id must exist in placeTypeCache, or First throws
                    // InvalidOperationException.
                    string placeTypeName = placeTypeCache.Where(aa => aa.typ_id == ptpr.typ_id).Select(aa => aa.Name).First();
                    // Example label: place type "A", property "B", prop_id 7 gives "A:B [7]".
                    // These dictionaries are static members of the converter types, so they are
                    // shared process-wide and filled only while empty. Add throws if a prop_id
                    // repeats.
                    ParameterTypeConverter.LabelsByCode.Add(ptpr.prop_id, placeTypeName + ":" + ptpr.Name + " [" + ptpr.prop_id.ToString() + "]");
                }
            }
            if (ParameterTypeConverter.AltLabelsByCode.Count == 0) {
                foreach (DataRow dr in reportManager.GetPropConfig()) {
                    // The alternative label is "placeType:treeNodeName", read by column names kept
                    // in BDConfigTepl.Props.
                    string diagr = dr[BDConfigTepl.Props.pcnst_PlaceType].ToString() + ":" + dr[BDConfigTepl.Props.pcnst_TreeNodeName].ToString();
                    int propId = (int) dr[BDConfigTepl.Props.pcnst_Prop_id];
                    ParameterTypeConverter.AltLabelsByCode.Add(propId, diagr);
                }
            }
            if (AdditionProp2TypeConverter.ci.Count == 0) {
                Ds.Resourse_cntRow[] rescnt = reportManager.GetResources(null);
                Ds.ParametrResourseRow[] prrr = reportManager.GetParameterResources();
                foreach (Ds.Resourse_cntRow rc in rescnt) {
                    foreach (Ds.ParametrResourseRow pr in prrr) {
                        if (rc.res_id == pr.res_id) {
                            // The label is "resource:group:parameter", keyed by ParamRes_id. The
                            // nested loops pair each resource with its parameter rows.
                            string wer = rc.Name + ":" + pr.NameGroup + ":" + pr.Name;
                            AdditionProp2TypeConverter.ci.Add(pr.ParamRes_id, wer);
                        }
                    }
                }
            }
            tvTreeRes.BeginUpdate();
            tvTreeRes.Nodes.Clear();
            TreeNode reportNode = new TreeNode(pattern.Name);
            tvTreeRes.Nodes.Add(reportNode);
            // These are the pattern's binding rows. Their prrep_id values pick the parameter
            // resource rows that make up the prototype tree.
            Ds.ParamResPlcRep_cntRow[] ppprc = reportManager.GetReportParamResPlc(pattern.PatternId);
            int[] prrid = ppprc.Select(aa => aa.prrep_id).ToArray();
            Ds.ParametrResourseRow[] prrrPatternPrototype = reportManager.GetParameterResources(prrid);
            // Only the resources used by the pattern are loaded, one per distinct res_id.
            var resourceIds = prrrPatternPrototype.Select(aa => aa.res_id).Distinct().ToArray();
            Ds.Resourse_cntRow[] ress = reportManager.GetResources(resourceIds);
            for (int u = 0; u < ress.Length; u++) {
                Ds.Resourse_cntRow resData = ress[u];
                Resource resource = new Resource();
                resource.res_id = resData.res_id;
                resource.Name = resData.Name;
                TreeNode rootNode = new TreeNode();
                rootNode.Text = resData.Name;
                rootNode.Tag = resource;
                reportNode.Nodes.Add(rootNode);
                // Group names are sorted before Distinct, so the group nodes appear
                // alphabetically.
                var groupDt = prrrPatternPrototype.Where(aa => aa.res_id == resData.res_id).OrderBy(a => a.NameGroup).Select(a => a.NameGroup).Distinct().ToArray();
                for (int j = 0; j < groupDt.Length; j++) {
                    var gr = groupDt[j];
                    TreeNode groupNode = new TreeNode(gr);
                    ResourceGroup childObj = new ResourceGroup();
                    childObj.Name = gr;
                    childObj.res_id = resData.res_id;
                    groupNode.Tag = childObj;
                    rootNode.Nodes.Add(groupNode);
                    // Joins the group's parameter resources with the binding rows on ParamRes_id,
                    // so each node carries both rows. A parameter resource with two binding rows
                    // produces two nodes.
                    foreach (var prd in prrrPatternPrototype.Where(aa => aa.res_id == resData.res_id && aa.NameGroup == gr).Join(ppprc, a => a.ParamRes_id, c => c.ParamRes_id, (q, s) => new { q, s }).OrderBy(a => a.q.Name).Select(a => new { q = a.q, s = a.s })) {
                        var prcPatternPrototype = new ParameterResource(prd.s, prd.q);
                        TreeNode prototypeNode = new TreeNode();
                        prototypeNode.Text = prcPatternPrototype.Name;
                        prototypeNode.ToolTipText = prcPatternPrototype.Comment;
                        prototypeNode.Tag = prcPatternPrototype;
                        groupNode.Nodes.Add(prototypeNode);
                    }
                }
            }
            reportNode.Expand();
            tvTreeRes.EndUpdate();
            Ds.ElToPR_RepRow[] lprrep = reportManager.GetElToPR(pattern.PatternId);
            tvParameters.BeginUpdate();
            tvParameters.Nodes.Clear();
            TreeNode reportNode1 = new TreeNode(pattern.Name);
            tvParameters.Nodes.Add(reportNode1);
            // Groups, parameters, view info, formula value rows and analytic rows are each fetched
            // once here and passed down the recursion of AddTreeNode.
            Ds.GroupParRepRow[] gPR = reportManager.GetPatternGroups(pattern.PatternId);
            Ds.ParametrRep_cntRow[] pPR = reportManager.GetPatternParameters(pattern.PatternId);
            Ds.InfoViewParametrrepRow[] iPR = reportManager.GetPatternParametersInfo(pattern.PatternId);
            Ds.FormulValueNodeRow[] fViewNodeRow = reportManager.GetFormulValueNodeList(pattern.PatternId);
            var analiticDataTable = reportManager.GetAnaliticPaternRep(pattern.PatternId);
            // The InstRep node's Tag stays null here. storeParameterNodes treats groups directly
            // under a non-group parent as top level (parent_gr 0), and
            // pgPattern_PropertyValueChanged may later put a ParameterGroup in this Tag.
            TreeNode reportNode2 = new TreeNode(BDConfigTepl.ConstField.cnstTreeInstRep);
            reportNode2.NodeFont = new Font(tvParameters.Font, FontStyle.Bold);
            reportNode2.ContextMenuStrip = cmsInstRep;
            reportNode1.Nodes.Add(reportNode2);
            // Id 0 is the parent value of top-level groups and parameters.
            AddTreeNode(reportNode2, 0, gPR, pPR, iPR, lprrep, ppprc, fViewNodeRow, analiticDataTable);
            TreeNode reportNode3 = new TreeNode(BDConfigTepl.ConstField.cnstTreeFlagFun);
            reportNode3.NodeFont = new Font(tvParameters.Font, FontStyle.Bold);
            reportNode3.ContextMenuStrip = cmsFormulas;
            reportNode1.Nodes.Add(reportNode3);
            reportNode1.Expand();
            reportNode1.Nodes[0].Expand();

            // Formula value nodes built here get no context menu, unlike the parameter formula
            // value nodes made in AddTreeNode.
            foreach (Ds.PatternFormulaRow pfr in reportManager.GetPatternFormulaList(pattern.PatternId)) {
                TreeNode treeNodePF = new TreeNode(pfr.Name_id);
                treeNodePF.ContextMenuStrip = cmsFormula;
                treeNodePF.Tag = new PatternFormula(pfr);
                reportNode3.Nodes.Add(treeNodePF);
                foreach (Ds.PatternFormulaValueRow pfvr in reportManager.GetPatternFormulaParameterList(pfr.id_form)) {
                    TreeNode treeNodePFValue = new TreeNode(pfvr.Name);
                    treeNodePFValue.Tag = new PatternFormulaParameter(pfvr);
                    treeNodePFValue.ForeColor = Color.DarkGray;
                    treeNodePF.Nodes.Add(treeNodePFValue);
                }
            }
            reportNode3.Expand();
            tvParameters.EndUpdate();
        }

        /// <summary>
        /// Sorts one level of nodes in place. The key is the part of the node Name before the first
        /// '#'; otherwise the SortName of a FormulaValueNode Tag; otherwise the Text. A
        /// ParameterGroup Tag whose Name contains '#' overrides the key with its part before '#'.
        /// For example, a group named "02#Totals" sorts under "02". None of the nodes built in this
        /// form set Name, so the key usually comes from Text or from the group name.
        /// string.CompareTo compares using the current culture.
        /// </summary>
        public void ReorderPatternNodes(TreeNodeCollection tnc) {
            TreeNode[] sortedValues;
            sortedValues = (TreeNode[])System.Array.CreateInstance(typeof(TreeNode), tnc.Count);
            tnc.CopyTo(sortedValues, 0);
            System.Array.Sort(sortedValues, (a, b) => {
                string a0;
                a0 = ((a.Name.IndexOf("#") != -1) ? a.Name.Split('#')[0] : ((a.Tag is FormulaValueNode) ? (a.Tag as FormulaValueNode).SortName : a.Text));
                ParameterGroup gg = new ParameterGroup();
                if ((a.Tag is ParameterGroup)) {
                    gg = a.Tag as ParameterGroup;
                    if ((gg.Name.IndexOf("#") != -1)) {
                        a0 = gg.Name.Split('#')[0];
                    }
                }
                string b0;
                b0 = ((b.Name.IndexOf("#") != -1) ? b.Name.Split('#')[0] : ((b.Tag is FormulaValueNode) ? (b.Tag as FormulaValueNode).SortName : b.Text));
                if ((b.Tag is ParameterGroup)) {
                    gg = b.Tag as ParameterGroup;
                    if ((gg.Name.IndexOf("#") != -1)) {
                        b0 = gg.Name.Split('#')[0];
                    }
                }
                return a0.CompareTo(b0);
            });
            // The collection is refilled from the sorted copy. Clearing first keeps every node
            // from appearing twice.
            tnc.Clear();
            tnc.AddRange(sortedValues);
        }

        /// <summary>
        /// Builds one level under treeNode for parent id id_par. First come the groups whose
        /// parent_gr equals id_par, each filled by recursing with its gr_id. Then come the
        /// parameters whose gr_id equals id_par, with their analytic ranges, their resource binding
        /// and their formula value children. Finally the level is reordered, so groups and
        /// parameters end up mixed by sort key rather than groups first.
        /// </summary>
        private void AddTreeNode(TreeNode treeNode, int id_par, Ds.GroupParRepRow[] gPR, Ds.ParametrRep_cntRow[] pPR, Ds.InfoViewParametrrepRow[] iPR, Ds.ElToPR_RepRow[] lprrep, Ds.ParamResPlcRep_cntRow[] dt4Pat, Ds.FormulValueNodeRow[] fViewNodeRow, DataTable analiticNodeDataTable) {
            foreach (Ds.GroupParRepRow grr in gPR) {
                if (grr.parent_gr == id_par) {
                    TreeNode tnoder = new TreeNode(grr.Name);
                    tnoder.NodeFont = new Font(treeNode.TreeView.Font, FontStyle.Bold);
                    tnoder.Tag = new ParameterGroup(grr);
                    tnoder.ContextMenuStrip = cmsParameterGroup;
                    treeNode.Nodes.Add(tnoder);
                    tnoder.Expand();
                    AddTreeNode(tnoder, grr.gr_id, gPR, pPR, iPR, lprrep, dt4Pat, fViewNodeRow, analiticNodeDataTable);
                }
            }
            // This sorts the caller's pPR array in place, on every call of the recursion.
            Array.Sort(pPR, (aa, bb) => aa.Name.CompareTo(bb.Name));
            foreach (var prrrr in pPR) {
                if (prrrr.gr_id == id_par) {
                    TreeNode newParamNode = new TreeNode(prrrr.Name);
                    // The first view info row with the same prrep_id is used. If there is none, a
                    // new row is created inside a new table so the Parameter still has a row to
                    // edit and save.
                    var info = iPR.Where((a) => { return a.prrep_id == prrrr.prrep_id; }).ToArray();
                    Ds.InfoViewParametrrepRow infRow = null;
                    if (info.Length != 0) {
                        infRow = info[0];
                    } else {
                        Ds.InfoViewParametrrepDataTable dtInfo = new Ds.InfoViewParametrrepDataTable();
                        infRow = dtInfo.NewInfoViewParametrrepRow();
                        dtInfo.Rows.Add(infRow);
                    }

                    Parameter param = new Parameter(prrrr, new ParameterViewInfo(infRow));
                    param.AnaliticTable = AnaliticRangesCache;
                    // The filter expression has the form "column=value", matching analytic rows by
                    // prrep_id. Each row's type decides which of the three range values receives
                    // its range_id. Rows of any other type are ignored.
                    foreach (DataRow prrrrr in analiticNodeDataTable.Select(BDConfigTepl.AnaliticParameter.prrep_id + "=" + prrrr.prrep_id)) {
                        if ((BDConfigTepl.TypeAnalyticParameter)(int)prrrrr[BDConfigTepl.AnaliticParameter.type] == BDConfigTepl.TypeAnalyticParameter.Contract) {
                            param.AnaliticParametrs.AnaliticContractValue = (Int32)prrrrr[BDConfigTepl.AnaliticParameter.range_id];
                        } else if ((BDConfigTepl.TypeAnalyticParameter)(int)prrrrr[BDConfigTepl.AnaliticParameter.type] == BDConfigTepl.TypeAnalyticParameter.Users) {
                            param.AnaliticParametrs.AnaliticUsersValue = (Int32)prrrrr[BDConfigTepl.AnaliticParameter.range_id];
                        } else if ((BDConfigTepl.TypeAnalyticParameter)(int)prrrrr[BDConfigTepl.AnaliticParameter.type] == BDConfigTepl.TypeAnalyticParameter.Metrolog) {
                            param.AnaliticParametrs.AnaliticMetrologValue = (Int32)prrrrr[BDConfigTepl.AnaliticParameter.range_id];
                        }
                    }
                    newParamNode.Tag = param;
                    newParamNode.ContextMenuStrip = cmsParameter;
                    treeNode.Nodes.Add(newParamNode);
                    foreach (var pppp in lprrep) {
                        if (pppp.prrep_id == prrrr.prrep_id) {
                            // A parameter counts as bound only if it appears in lprrep. Its
                            // ParamResId is the first binding row's ParamRes_id for the same
                            // prrep_id.
                            var fs = dt4Pat.Where(aa => aa.prrep_id == pppp.prrep_id).Select(aa => aa.ParamRes_id);
                            if (fs.Count() > 0) {
                                param.ParamResId = fs.ToArray()[0];
                            }
                            break;
                        }
                    }
                    // Formula value rows belong to this parameter when src_prrep_type equals its
                    // prrep_id and src_prrep_gr equals its gr_id. They are added sorted by name.
                    foreach (Ds.FormulValueNodeRow fvnr in fViewNodeRow.Where(aa => aa.src_prrep_type == prrrr.prrep_id && aa.src_prrep_gr == prrrr.gr_id).OrderBy(aa => aa.Name)) {
                        int prrep = -1;
                        // ParamResId stays -1 when no binding row exists for the value's prrep_id.
                        var pl = dt4Pat.Where(aa => aa.prrep_id == fvnr.prrep_id).Select(aa => aa.ParamRes_id);
                        if (pl.Count() > 0) {
                            prrep = pl.ToArray()[0];
                        }
                        TreeNode sonNode = new TreeNode(fvnr.Name);
                        sonNode.ForeColor = Color.DarkGray;
                        sonNode.ContextMenuStrip = cmsFormulaValue;
                        // Null columns map to type code 0 and to null additional properties.
                        sonNode.Tag = new ParameterFormulValue() { ParamResId = prrep, Name = fvnr.Name, type_data = (ParameterType)(fvnr.Istype_dataNull() ? 0 : fvnr.type_data), AdditionProp = (fvnr.IsAdditionPropNull() ? (int?)null : fvnr.AdditionProp), AdditionProp2 = (fvnr.IsAdditionProp2Null() ? (int?)null : fvnr.AdditionProp2) };
                        newParamNode.Nodes.Add(sonNode);
                    }
                }
            }
            // Only this level is sorted. Deeper levels were sorted by their own recursive calls.
            ReorderPatternNodes(treeNode.Nodes);
        }

        /// <summary>
        /// Makes a formula node's children match the variable names of the expression. It returns
        /// false and leaves the tree unchanged when parsing fails. Children whose Text matches a
        /// name are kept, so their bindings survive. Missing names get new unbound nodes, and
        /// children not named are dropped. Example: children [a, b] with formula "a+c" become [a
        /// kept, c new]. A PatternFormula node gets PatternFormulaParameter children tied to its
        /// id_form; other nodes get ParameterFormulValue children.
        /// </summary>
        public bool AddParameterFormula(TreeNode parameterNode, string formula) {
            bool patternNode = false;
            int id_form = -1;
            if (parameterNode.Tag is PatternFormula) {
                patternNode = true;
                id_form = (parameterNode.Tag as PatternFormula).id_form;
            }
            // Any exception from Parse is caught and turned into a false result.
            Parser p = new Parser(new ELW.Library.Math.OperationsRegistry());
            PreparedExpression prpr;
            try {
                prpr = p.Parse(formula);
            } catch {
                return false;
            }

            if (parameterNode.Tag is Parameter) {
                // A FlagFunction parameter holds no formula values: its children are removed and
                // true is returned without marking the pattern changed.
                if ((parameterNode.Tag as Parameter).ParameterInfo.type_data == ParameterType.FlagFunction) {
                    parameterNode.Nodes.Clear();
                    return true;
                }
            }

            tvParameters.BeginUpdate();

            List<TreeNode> tasks = new List<TreeNode>();
            // The resulting children follow the order of these names.
            string[] data = prpr.GetValuesName();
            foreach (string s in data) {
                bool exists = false;
                foreach (TreeNode tn in parameterNode.Nodes) {
                    if (tn.Text == s) {
                        exists = true;
                        tasks.Add(tn);
                        break;
                    }
                }
                if (!exists) {
                    TreeNode tn = new TreeNode(s);
                    tn.ForeColor = Color.DarkGray;
                    tn.ContextMenuStrip = cmsFormulaValue;
                    if (patternNode) {
                        tn.Tag = new PatternFormulaParameter(s, id_form);
                    } else {
                        tn.Tag = new ParameterFormulValue() { ParamResId = -1, Name = s };
                    }
                    tasks.Add(tn);
                }
            }
            // The list is built first and the children replaced afterwards, because the loop above
            // reads parameterNode.Nodes while it searches.
            parameterNode.Nodes.Clear();
            parameterNode.Nodes.AddRange(tasks.ToArray());
            tvParameters.EndUpdate();

            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
            return true;
        }

        /// <summary>
        /// Walks the whole resource tree. It paints the ParameterResource nodes whose ParamRes_id
        /// equals relation.ParamResId and scrolls the first of them into view; all other
        /// ParameterResource nodes get the tree's background back. A null relation clears every
        /// highlight. Colours are set only when they differ, which avoids needless repaints during
        /// mouse moves.
        /// </summary>
        private void highlightResourceNodes(ParamResRelation relation, TreeNodeCollection nodes) {
            foreach (TreeNode node in nodes) {
                if (node.Tag is ParameterResource) {
                    ParameterResource resource = (ParameterResource)node.Tag;
                    if (relation != null && relation.ParamResId == resource.ParamRes_id) {
                        if (node.BackColor != Color.CadetBlue) {
                            node.BackColor = Color.CadetBlue;
                            node.EnsureVisible();
                        }
                    } else if (node.BackColor != tvTreeRes.BackColor) {
                        node.BackColor = tvTreeRes.BackColor;
                    }
                }
                highlightResourceNodes(relation, node.Nodes);
            }
        }

        /// <summary>
        /// Mirror of highlightResourceNodes for the parameter tree: it paints ParamResRelation
        /// nodes bound to the given resource, and a null resource clears them all.
        /// </summary>
        private void highlightParameterNodes(ParameterResource resource, TreeNodeCollection nodes) {
            foreach (TreeNode node in nodes) {
                if (node.Tag is ParamResRelation) {
                    ParamResRelation relation = (ParamResRelation)node.Tag;
                    if (resource != null && relation.ParamResId == resource.ParamRes_id) {
                        if (node.BackColor != Color.CadetBlue) {
                            node.BackColor = Color.CadetBlue;
                            node.EnsureVisible();
                        }
                    } else if (node.BackColor != tvTreeRes.BackColor) {
                        node.BackColor = tvTreeRes.BackColor;
                    }
                }
                highlightParameterNodes(resource, node.Nodes);
            }
        }

        /// <summary>
        /// Hovering a node whose Tag is a ParamResRelation highlights the resource bound to it in
        /// tvTreeRes. Holding Ctrl freezes the current highlight so the user can move across to the
        /// other tree.
        /// </summary>
        private void tvParameters_MouseMove(object sender, MouseEventArgs e) {
            TreeViewHitTestInfo hti = tvParameters.HitTest(e.Location);
            if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
                return;
            }
            if (highlightedParameterNode != null) {
                // The previous hover node is unpainted once the pointer leaves it or stops being
                // over a Parameter node.
                if (hti.Node == null || !(hti.Node.Tag is Parameter) || hti.Node != highlightedParameterNode) {
                    highlightedParameterNode.BackColor = tvTreeRes.BackColor;
                    highlightedParameterNode = null;
                }
            }
            // The resource tree is repainted only when the hovered node changes, not on every
            // mouse move over the same node.
            if (hti.Node != null && hti.Node.Tag is ParamResRelation) {
                if (hti.Node != highlightedParameterNode) {
                    ParamResRelation relation = (ParamResRelation)hti.Node.Tag;
                    highlightResourceNodes(relation, tvTreeRes.Nodes);
                    hti.Node.BackColor = Color.CadetBlue;
                    highlightedParameterNode = hti.Node;
                }
            } else {
                highlightResourceNodes(null, tvTreeRes.Nodes);
            }
        }

        private void tvParameters_MouseLeave(object sender, EventArgs e) {
            highlightResourceNodes(null, tvTreeRes.Nodes);
        }

        /// <summary>
        /// Mirror of the parameter-tree hover: hovering a ParameterResource highlights every
        /// parameter-side node bound to it, and Ctrl freezes the highlight.
        /// </summary>
        private void tvTreeRes_MouseMove(object sender, MouseEventArgs e) {
            TreeViewHitTestInfo hti = tvTreeRes.HitTest(e.Location);
            if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
                return;
            }
            if (highlightedResourceNode != null) {
                if (hti.Node == null || !(hti.Node.Tag is ParameterResource) || hti.Node != highlightedResourceNode) {
                    highlightedResourceNode.BackColor = tvParameters.BackColor;
                    highlightedResourceNode = null;
                }
            }
            if (hti.Node != null && hti.Node.Tag is ParameterResource) {
                if (hti.Node != highlightedResourceNode) {
                    ParameterResource resource = (ParameterResource)hti.Node.Tag;
                    highlightParameterNodes(resource, tvParameters.Nodes);
                    hti.Node.BackColor = Color.CadetBlue;
                    highlightedResourceNode = hti.Node;
                }
            } else {
                highlightParameterNodes(null, tvParameters.Nodes);
            }
        }

        private void tvTreeRes_MouseLeave(object sender, EventArgs e) {
            highlightParameterNodes(null, tvParameters.Nodes);
            highlightedParameterNode = null;
        }

        /// <summary>
        /// The grid shows the Tag even if the selection change is later cancelled.
        /// </summary>
        private void tvTreeRes_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            pgTreeRes.SelectedObject = e.Node.Tag;
        }

        private void tvParameters_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            pgParameters.SelectedObject = e.Node.Tag;
        }

        /// <summary>
        /// Attached to the MouseClick events of tvPatterns and tvParameters. On a right click it
        /// stores the node in its context menu's Tag, which every menu handler reads back through
        /// the menu item's Owner. It also selects the node, which for tvPatterns raises the select
        /// events and loads that pattern.
        /// </summary>
        private void TreeView_MouseDown(object sender, MouseEventArgs e) {
            TreeView tv = (TreeView)sender;
            TreeViewHitTestInfo hti = tv.HitTest(e.Location);
            if (e.Button == MouseButtons.Right && hti.Node != null && hti.Node.ContextMenuStrip != null) {
                hti.Node.ContextMenuStrip.Tag = hti.Node;
                tv.SelectedNode = hti.Node;
            }
        }

        /// <summary>
        /// Adds an empty ParameterGroup as the last child, without reordering. Its ids and parent
        /// are filled in by storeParameterNodes at the next save.
        /// </summary>
        private void tsmiAddParameterGroup_Click(object sender, EventArgs e) {
            TreeNode inst_Rep = (TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag;
            TreeNode tnn = new TreeNode(BDConfigTepl.ConstField.cnstNewParameterGroup);
            tnn.NodeFont = new Font(inst_Rep.TreeView.Font, FontStyle.Bold);
            tnn.Tag = new ParameterGroup();
            tnn.ContextMenuStrip = cmsParameterGroup;
            inst_Rep.Nodes.Add(tnn);
            tvParameters.SelectedNode = tnn;
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        /// <summary>
        /// The new Parameter gets the pattern's range table so its analytic properties can offer
        /// choices.
        /// </summary>
        private void tsmiAddParameter_Click(object sender, EventArgs e) {
            Pattern dt = (Pattern)tvPatterns.SelectedNode.Tag;
            TreeNode source_Rep = (TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag;
            TreeNode tnn = new TreeNode(BDConfigTepl.ConstField.cnstNewParameter);
            Parameter ps = new Parameter();
            ps.AnaliticTable = dt.AnaliticRanges;
            tnn.Tag = ps;
            tnn.ContextMenuStrip = cmsParameter;
            source_Rep.Nodes.Add(tnn);
            tvParameters.SelectedNode = tnn;
            dt.changed = true;
        }

        /// <summary>
        /// Only the node is removed here. The rows are deleted at the next save, when
        /// DeleteUnusedGroups and DeleteUnusedParameters receive the ids still present in the tree.
        /// </summary>
        private void tsmiParameterGroupDelete_Click(object sender, EventArgs e) {
            ((TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag).Remove();
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        private void tsmiParameterDelete_Click(object sender, EventArgs e) {
            ((TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag).Remove();
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }
        /// <summary>
        /// ParamResId 0 marks the parameter as unbound. storeParameterRelations drops it because no
        /// collected resource has id 0.
        /// </summary>
        private void bindClearToolStripClicked(object sender, EventArgs e) {
            ((ParamResRelation)((TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag).Tag).ParamResId = 0;
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        /// <summary>
        /// The report type decides whether the InstRep node is saved as a group. Moving from a
        /// Current* type to any other type gives that node a new ParameterGroup, so the next save
        /// writes it and its child groups point to it. Moving from another type into a Current*
        /// type clears its Tag and sets parent_gr to 0 on its direct child groups, making them top
        /// level.
        /// </summary>
        private void pgPattern_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
            if (e.ChangedItem.PropertyDescriptor.Name == BDConfigTepl.Props.cnstp_Name) {
                tvPatterns.SelectedNode.Text = ((Pattern)tvPatterns.SelectedNode.Tag).Name;
            } else if (e.ChangedItem.PropertyDescriptor.Name == BDConfigTepl.Props.pcnst_Typ_Report) {
                ReportType oldReportType = (ReportType)e.OldValue;
                ReportType newReportType = (ReportType)e.ChangedItem.Value;
                // Example: CurrentReport changed to any other type takes this branch. A change
                // between CurrentReport and CurrentObjectReport matches neither branch and leaves
                // the tree alone.
                if ((oldReportType == ReportType.CurrentObjectReport || oldReportType == ReportType.CurrentReport) && newReportType != ReportType.CurrentObjectReport && newReportType != ReportType.CurrentReport) {
                    tvParameters.Nodes[0].Nodes[0].Tag = new ParameterGroup();
                } else if (oldReportType != ReportType.CurrentObjectReport && oldReportType != ReportType.CurrentReport) {
                    if (newReportType == ReportType.CurrentObjectReport || newReportType == ReportType.CurrentReport) {
                        tvParameters.Nodes[0].Nodes[0].Tag = null;
                        foreach (TreeNode tnod in tvParameters.Nodes[0].Nodes[0].Nodes) {
                            if (tnod.Tag is ParameterGroup) {
                                ((ParameterGroup)tnod.Tag).parent_gr = 0;
                            }
                        }
                    }
                }
            }
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        /// <summary>
        /// Keeps node texts in step with names edited in the grid. Switching a parameter to
        /// FlagFunction removes its formula value children, as AddParameterFormula does.
        /// </summary>
        private void tvParameters_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
            if (e.ChangedItem.PropertyDescriptor.Name == BDConfigTepl.Props.cnstp_Name) {
                if (tvParameters.SelectedNode.Tag is ParameterGroup) {
                    tvParameters.SelectedNode.Text = ((ParameterGroup)tvParameters.SelectedNode.Tag).Name;
                } else if (tvParameters.SelectedNode.Tag is Parameter) {
                    tvParameters.SelectedNode.Text = ((Parameter)tvParameters.SelectedNode.Tag).Name;
                }
            }
            if (e.ChangedItem.PropertyDescriptor.Name == BDConfigTepl.Props.cnstp_NameId) {
                if (tvParameters.SelectedNode.Tag is PatternFormula) {
                    tvParameters.SelectedNode.Text = ((PatternFormula)tvParameters.SelectedNode.Tag).Name_id;
                }
            }
            if (e.ChangedItem.PropertyDescriptor.Name == BDConfigTepl.Props.cnstp_TypeData) {
                if (tvParameters.SelectedNode.Tag is Parameter) {
                    if ((tvParameters.SelectedNode.Tag as Parameter).ParameterInfo.type_data == ParameterType.FlagFunction) {
                        tvParameters.SelectedNode.Nodes.Clear();
                    }
                }
            }
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        /// <summary>
        /// Deletes the direct child patterns first and then the pattern itself, using the pattern
        /// node stored in the menu's Tag. Grandchildren are not visited. Both right-hand trees and
        /// their grids are cleared because they showed the deleted pattern.
        /// </summary>
        private void tsmiPatternDelete_Click(object sender, EventArgs e) {
            if (MessageBox.Show(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_Question_Delete_Pattern, ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_Question_delete_rep, MessageBoxButtons.YesNo) == DialogResult.Yes) {
                TreeNode curV = (TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag;
                foreach(TreeNode tn in curV.Nodes) {
                    reportManager.DeletePattern(((Pattern)tn.Tag).PatternId);
                }
                reportManager.DeletePattern(((Pattern)curV.Tag).PatternId);
                curV.Remove();
                tvTreeRes.Nodes.Clear();
                tvParameters.Nodes.Clear();
                pgTreeRes.SelectedObject = null;
                pgParameters.SelectedObject = null;
            }
        }

        private void tsmiUpdateResources_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// The new pattern is created for the current filter, which may be -1. The list is reloaded
        /// and its last root node is selected, which is the new pattern only when LoadReportList
        /// returns it last.
        /// </summary>
        private void tsiCreatePattern_Click(object sender, EventArgs e) {
            int placeType = ((PlaceTypeComboBoxItem)cbPlaceTypes.SelectedItem).TypeId;
            reportManager.CreatePattern(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_NEW_PATTERN_RR, String.Empty, placeType);
            LoadPatterns(placeType);
            tvPatterns.SelectedNode = tvPatterns.Nodes[tvPatterns.Nodes.Count - 1];
        }

        /// <summary>
        /// Depth-first walk in display order. Each group and parameter gets the next sortIndex, so
        /// fSort keeps the tree order; for example group G, its parameter P and a later parameter Q
        /// get 0, 1 and 2. A node's parent id is its parent's GroupId when the parent Tag is a
        /// ParameterGroup, and 0 otherwise. Each group row is written before its children are
        /// visited, so they read its GroupId after the group has been stored. The three range lists
        /// grow in step with parameterIds, one entry per parameter.
        /// </summary>
        private void storeParameterNodes(TreeNode node, List<int> groupIds, List<int> parameterIds, List<int> contractRanges, List<int> usersRanges, List<int> metrologRanges, ref int sortIndex) {
            Pattern pattern = (Pattern)tvPatterns.SelectedNode.Tag;
            if (node.Tag is ParameterGroup) {
                ParameterGroup group = (ParameterGroup)node.Tag;
                group.PatternId = pattern.PatternId;
                group.fSort = sortIndex++;
                group.parent_gr = node.Parent.Tag is ParameterGroup ? ((ParameterGroup)node.Parent.Tag).GroupId : 0;
                reportManager.AddOrUpdateParameterGroup(group.row);
                groupIds.Add(group.GroupId);
            } else if (node.Tag is Parameter) {
                Parameter parameter = (Parameter)node.Tag;
                parameter.pat_id = pattern.PatternId;
                parameter.fSort = sortIndex++;
                parameter.gr_id = node.Parent.Tag is ParameterGroup ? ((ParameterGroup)node.Parent.Tag).GroupId : 0;
                reportManager.AddOrUpdateParameter(parameter.row);
                // The view info row is keyed by the parameter's prrep_id, read after the parameter
                // row has been written.
                parameter.ParameterInfo.prrep_id = parameter.prrep_id;
                parameter.ParameterInfo.PatternId = pattern.PatternId;
                reportManager.AddOrUpdateInfoViewParameter(parameter.ParameterInfo.row);
                parameterIds.Add(parameter.prrep_id);
                contractRanges.Add(parameter.AnaliticParametrs.AnaliticContractValue);
                usersRanges.Add(parameter.AnaliticParametrs.AnaliticUsersValue);
                metrologRanges.Add(parameter.AnaliticParametrs.AnaliticMetrologValue);
            }
            foreach (TreeNode child in node.Nodes) {
                storeParameterNodes(child, groupIds, parameterIds, contractRanges, usersRanges, metrologRanges, ref sortIndex);
            }
        }

        /// <summary>
        /// Writes every ParameterResource in the subtree with the current PatternId and collects
        /// them. The list shows which resources still exist when bindings are stored.
        /// </summary>
        private void collectParameterResources(TreeNode node, ref List<ParameterResource> resources) {
            Pattern pattern = (Pattern)tvPatterns.SelectedNode.Tag;
            if (node.Tag is ParameterResource) {
                ParameterResource resource = (ParameterResource)node.Tag;
                resources.Add(resource);
                resource.PatternId = pattern.PatternId;
                reportManager.AddOrUpdateParameterResource(resource.row);
            }
            foreach (TreeNode child in node.Nodes) {
                collectParameterResources(child, ref resources);
            }
        }

        /// <summary>
        /// Maps each Parameter's prrep_id to its ParamResId across the whole subtree.
        /// Dictionary.Add throws on a repeated key, so prrep_id values must be unique, which holds
        /// after storeParameterNodes has written every parameter.
        /// </summary>
        private Dictionary<int, int> getParameterRelations(TreeNodeCollection nodes) {
            Dictionary<int, int> relations = new Dictionary<int, int>();
            foreach (TreeNode node in nodes) {
                if (node.Tag is Parameter) {
                    Parameter parameter = (Parameter)node.Tag;
                    relations.Add(parameter.prrep_id, parameter.ParamResId);
                }
                foreach (KeyValuePair<int, int> pair in getParameterRelations(node.Nodes)) {
                    relations.Add(pair.Key, pair.Value);
                }
            }
            return relations;
        }

        /// <summary>
        /// Collects each PatternFormula row with the rows of its PatternFormulaParameter children,
        /// searching the whole subtree.
        /// </summary>
        private Dictionary<Ds.PatternFormulaRow, List<Ds.PatternFormulaValueRow>> getPatternFormulas(TreeNodeCollection nodes) {
            Dictionary<Ds.PatternFormulaRow, List<Ds.PatternFormulaValueRow>> formulas = new Dictionary<Ds.PatternFormulaRow, List<Ds.PatternFormulaValueRow>>();
            foreach (TreeNode node in nodes) {
                if (node.Tag is PatternFormula) {
                    List<Ds.PatternFormulaValueRow> values = new List<Ds.PatternFormulaValueRow>();
                    PatternFormula formula = (PatternFormula)node.Tag;
                    formulas.Add(formula.row, values);
                    foreach (TreeNode valueNode in node.Nodes) {
                        if (valueNode.Tag is PatternFormulaParameter) {
                            PatternFormulaParameter formulaParameter = (PatternFormulaParameter)valueNode.Tag;
                            values.Add(formulaParameter.row);
                        }
                    }
                }
                foreach (KeyValuePair<Ds.PatternFormulaRow, List<Ds.PatternFormulaValueRow>> pair in getPatternFormulas(node.Nodes)) {
                    formulas.Add(pair.Key, pair.Value);
                }
            }
            return formulas;
        }

        /// <summary>
        /// Groups ParameterFormulValue nodes by the prrep_id of their parent node, which must carry
        /// a Parameter Tag or the cast throws.
        /// </summary>
        private Dictionary<int, List<ParameterFormulValue>> getFormulaValues(TreeNodeCollection nodes) {
            Dictionary<int, List<ParameterFormulValue>> values = new Dictionary<int, List<ParameterFormulValue>>();
            foreach (TreeNode node in nodes) {
                if (node.Tag is ParameterFormulValue) {
                    Parameter parameter = (Parameter)node.Parent.Tag;
                    ParameterFormulValue value = (ParameterFormulValue)node.Tag;
                    if (!values.ContainsKey(parameter.prrep_id)) {
                        values.Add(parameter.prrep_id, new List<ParameterFormulValue>());
                    }
                    values[parameter.prrep_id].Add(value);
                }
                foreach (KeyValuePair<int, List<ParameterFormulValue>> pair in getFormulaValues(node.Nodes)) {
                    values.Add(pair.Key, pair.Value);
                }
            }
            return values;
        }

        /// <summary>
        /// Keeps only bindings whose ParamResId belongs to a resource still in the resource tree,
        /// then replaces all of the pattern's bindings at once by deleting and re-adding them.
        /// Example: bindings {10→5, 11→0} with resources {5, 7} become {10→5}. The keys are copied
        /// into a new list because the dictionary is changed inside the loop.
        /// </summary>
        private void storeParameterRelations(Pattern pattern, List<ParameterResource> resources) {
            reportManager.GetElToPR(pattern.PatternId);
            Dictionary<int, int> relations = getParameterRelations(tvParameters.Nodes);
            foreach (int prrepId in new List<int>(relations.Keys)) {
                int paramResId = relations[prrepId];
                int[] ids = resources.Where(aa => aa.ParamRes_id == paramResId).Select(aa => aa.ParamRes_id).ToArray();
                if (ids.Length != 0) {
                    relations[prrepId] = ids[0];
                } else {
                    relations.Remove(prrepId);
                }
            }
            reportManager.DeleteParameterPrototypeRelation(pattern.PatternId);
            reportManager.AddParameterPrototypeRelation(pattern.PatternId, relations);
        }

        /// <summary>
        /// All formula values of the pattern are deleted and re-added. A value whose bound resource
        /// is no longer in the tree is stored with -1.
        /// </summary>
        private void storeFormulaValues(Pattern pattern, List<ParameterResource> resources) {
            Dictionary<int, List<ParameterFormulValue>> values = getFormulaValues(tvParameters.Nodes);
            reportManager.DeleteFormulaValues(pattern.PatternId);
            foreach (int prrepId in new List<int>(values.Keys)) {
                foreach (ParameterFormulValue value in values[prrepId]) {
                    int[] ids = resources.Where(aa => aa.ParamRes_id == value.ParamResId).Select(aa => aa.ParamRes_id).ToArray();
                    int paramResId = -1;
                    if (ids.Length != 0) {
                        paramResId = ids[0];
                    }
                    reportManager.AddFormulaValue(prrepId, pattern.PatternId, value.Name, paramResId, (int)value.type_data, value.AdditionProp, value.AdditionProp2);
                }
            }
        }

        /// <summary>
        /// Writes each formula, then its values with formula_id taken from the formula just
        /// written. It then deletes the values and formulas whose ids were not kept, so whatever
        /// was removed from the tree disappears from the database.
        /// </summary>
        private void storePatternFormulas(Pattern pattern, List<ParameterResource> resources) {
            Dictionary<Ds.PatternFormulaRow, List<Ds.PatternFormulaValueRow>> formulas = getPatternFormulas(tvParameters.Nodes);
            List<int> formulaIds = new List<int>();
            foreach (Ds.PatternFormulaRow formulaRow in formulas.Keys) {
                formulaRow.pat_id = pattern.PatternId;
                reportManager.AddOrUpdatePatternFormula(formulaRow);
                formulaIds.Add(formulaRow.id_form);
                List<int> valueIds = new List<int>();
                foreach (Ds.PatternFormulaValueRow valueRow in formulas[formulaRow]) {
                    valueRow.formula_id = formulaRow.id_form;
                    reportManager.AddOrUpdatePatternFormulaValue(valueRow);
                    valueIds.Add(valueRow.value_id);
                }
                reportManager.DeleteOldPatternFormulaValues(formulaRow.id_form, valueIds.ToArray());
            }
            reportManager.DeleteOldPatternFormula(pattern.PatternId, formulaIds.ToArray());
        }

        /// <summary>
        /// The order matters. Groups and parameters are written first so their ids exist. Unused
        /// rows are then deleted using the collected ids. Resources are written before bindings,
        /// because bindings are filtered against the collected resource list, and formulas come
        /// last. The walk starts at the pattern root, whose Tag is null, so only its subtree is
        /// stored.
        /// </summary>
        private void StorePattern() {
            Pattern pattern = (Pattern)tvPatterns.SelectedNode.Tag;
            reportManager.AddOrUpdatePattern(pattern.row);
            reportManager.UpdatePatternPlaceTypes(pattern.PatternId, pattern.ObjectTypes.SelectedTypes.ToArray());
            List<int> groupIds = new List<int>();
            List<int> parameterIds = new List<int>();
            List<int> rangeIds = new List<int>();
            List<int> usersRanges = new List<int>();
            List<int> metrologRanges = new List<int>();
            int sortIndex = 0;
            storeParameterNodes(tvParameters.Nodes[0], groupIds, parameterIds, rangeIds, usersRanges, metrologRanges, ref sortIndex);
            reportManager.DeleteUnusedGroups(pattern.PatternId, groupIds.ToArray());
            reportManager.DeleteUnusedInfoViewParameter(pattern.PatternId, parameterIds.ToArray());
            reportManager.DeleteUnusedParameters(pattern.PatternId, parameterIds.ToArray());
            List<ParameterResource> resources = new List<ParameterResource>();
            collectParameterResources(tvTreeRes.Nodes[0], ref resources);
            int[] resourceIds = resources.Select(aa => aa.ParamRes_id).ToArray();
            reportManager.DeleteUnusedParameterResources(pattern.PatternId, resourceIds);
            storeParameterRelations(pattern, resources);
            storeFormulaValues(pattern, resources);
            storePatternFormulas(pattern, resources);
            // The range ids are laid out as contract, users and metrolog blocks, and parameterIds
            // is repeated three times to match them index by index. Example: parameters [10, 11]
            // with contract [1, 2], users [3, 4] and metrolog [5, 6] give ranges [1, 2, 3, 4, 5,
            // 6] paired with ids [10, 11, 10, 11, 10, 11].
            rangeIds.AddRange(usersRanges);
            rangeIds.AddRange(metrologRanges);
            List<int> rangeParameterIds = new List<int>(parameterIds);
            rangeParameterIds.AddRange(parameterIds);
            rangeParameterIds.AddRange(parameterIds);
            reportManager.AddorUpdateAnaliticRanges(pattern.PatternId, rangeIds.ToArray(), rangeParameterIds.ToArray());
            pattern.changed = false;
        }

        /// <summary>
        /// The context menu is rebuilt on every right click. An add item is always present; a
        /// remove item is added for any node but the root. The add item holds one empty entry so it
        /// shows a submenu arrow, and its real submenu is filled on hover by the filler chosen from
        /// the node's Tag: the root gets resources, a Resource gets its groups, and a ResourceGroup
        /// gets its parameters. A ParameterResource node gets no filler, so only the empty entry is
        /// shown.
        /// </summary>
        private void tvTreeRes_MouseClick(object sender, MouseEventArgs e) {
            TreeViewHitTestInfo hti = ((TreeView)sender).HitTest(e.Location);
            if (e.Button == MouseButtons.Right && hti.Node != null) {
                cmsTreeRes.Items.Clear();
                ToolStripMenuItem addItem = new ToolStripMenuItem("Добавить");
                cmsTreeRes.Items.Add(addItem);
                if (hti.Node.Parent != null) {
                    ToolStripMenuItem removeItem = new ToolStripMenuItem("Удалить");
                    cmsTreeRes.Items.Add(removeItem);
                    removeItem.Click += tsmiTreeResRemove_Click;
                }
                addItem.DropDownItems.Add(string.Empty);
                addItem.Tag = hti.Node.Tag;
                if (hti.Node.Tag == null) {
                    addItem.MouseEnter += fillResourcesMenu;
                } else if (hti.Node.Tag is Resource) {
                    addItem.MouseEnter += fillGroupsMenu;
                } else if (hti.Node.Tag is ResourceGroup) {
                    addItem.MouseEnter += fillParameterResourcesMenu;
                }
                // The node keeps this shared menu, with itself in the menu's Tag, so the remove
                // handler knows which node to delete.
                hti.Node.ContextMenuStrip = cmsTreeRes;
                hti.Node.ContextMenuStrip.Tag = hti.Node;
            }
        }

        private void tsmiTreeResRemove_Click(object sender, EventArgs e) {
            ((TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag).Remove();
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        /// <summary>
        /// The submenu is refilled on every hover. Each resource entry gets its own lazy group
        /// submenu, and clicking it adds all of that resource's parameters at once.
        /// </summary>
        private void fillResourcesMenu(object sender, EventArgs e) {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            menuItem.DropDownItems.Clear();
            foreach (Ds.Resourse_cntRow resourceRow in resourceCache.OrderBy(aa => aa.Name)) {
                Resource resource = new Resource();
                resource.res_id = resourceRow.res_id;
                resource.Name = resourceRow.Name;
                ToolStripMenuItem resourceItem = new ToolStripMenuItem(resource.Name);
                resourceItem.Tag = resource;
                menuItem.DropDownItems.Add(resourceItem);
                resourceItem.DropDownItems.Add(string.Empty);
                resourceItem.MouseEnter += fillGroupsMenu;
                resourceItem.Click += addResourceParameters_Click;
            }
        }

        /// <summary>
        /// Parameters are added sorted by group and then by name. addParameterResourceNode skips
        /// any that are already present.
        /// </summary>
        private void addResourceParameters_Click(object sender, EventArgs e) {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            Resource resource = (Resource)menuItem.Tag;
            var rows = parametrResourseRowCache.Where(aa => aa.res_id == resource.res_id).OrderBy(aa => aa.NameGroup).ThenBy(aa => aa.Name);
            tvTreeRes.BeginUpdate();
            foreach (Ds.ParametrResourseRow row in rows) {
                addParameterResourceNode(row);
            }
            tvTreeRes.EndUpdate();
        }

        /// <summary>
        /// Group names are sorted before Distinct, and each entry gets a lazy submenu of its
        /// parameters. Clicking an entry adds the whole group.
        /// </summary>
        private void fillGroupsMenu(object sender, EventArgs e) {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            Resource resource = (Resource)menuItem.Tag;
            menuItem.DropDownItems.Clear();
            foreach (string groupName in parametrResourseRowCache.Where(aa => aa.res_id == resource.res_id).OrderBy(aa => aa.NameGroup).Select(aa => aa.NameGroup).Distinct()) {
                ToolStripMenuItem groupItem = new ToolStripMenuItem(groupName);
                menuItem.DropDownItems.Add(groupItem);
                ResourceGroup group = new ResourceGroup() { Name = groupName, res_id = resource.res_id };
                groupItem.Tag = group;
                groupItem.DropDownItems.Add(string.Empty);
                groupItem.MouseEnter += fillParameterResourcesMenu;
                groupItem.Click += addGroupParameters_Click;
            }
        }

        /// <summary>
        /// The group name comes from the menu text, which equals the ResourceGroup name set in
        /// fillGroupsMenu.
        /// </summary>
        private void addGroupParameters_Click(object sender, EventArgs e) {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            ResourceGroup group = (ResourceGroup)menuItem.Tag;
            string groupName = menuItem.Text;
            var rows = parametrResourseRowCache.Where(aa => aa.res_id == group.res_id && aa.NameGroup == groupName).OrderBy(aa => aa.Name);
            tvTreeRes.BeginUpdate();
            foreach (Ds.ParametrResourseRow row in rows) {
                addParameterResourceNode(row);
            }
            tvTreeRes.EndUpdate();
        }

        private void fillParameterResourcesMenu(object sender, EventArgs e) {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            ResourceGroup group = (ResourceGroup)menuItem.Tag;
            menuItem.DropDownItems.Clear();
            foreach (Ds.ParametrResourseRow row in parametrResourseRowCache.Where(aa => aa.res_id == group.res_id && aa.NameGroup == group.Name).OrderBy(aa => aa.Name)) {
                ToolStripMenuItem parameterItem = new ToolStripMenuItem(row.Name);
                menuItem.DropDownItems.Add(parameterItem);
                parameterItem.Click += addParameterResource_Click;
                parameterItem.Tag = row;
            }
        }

        /// <summary>
        /// Finds or creates the resource node, then the group node, then the parameter node under
        /// the tree root, matching on node text at each level. A parameter already present under
        /// the same names is not added again. row.res_id must exist in resourceCache, or indexing
        /// the empty result throws. The pattern is marked changed even when nothing was added.
        /// </summary>
        private void addParameterResourceNode(Ds.ParametrResourseRow row) {
            Ds.Resourse_cntRow resourceRow = resourceCache.Where(aa => aa.res_id == row.res_id).ToArray()[0];
            TreeNode resourceNode = null;
            foreach (TreeNode node in tvTreeRes.Nodes[0].Nodes) {
                if (node.Text == resourceRow.Name) {
                    resourceNode = node;
                    break;
                }
            }
            if (resourceNode == null) {
                resourceNode = new TreeNode(resourceRow.Name);
                resourceNode.Tag = new Resource() { Name = resourceRow.Name, res_id = resourceRow.res_id };
                tvTreeRes.Nodes[0].Nodes.Add(resourceNode);
            }
            TreeNode groupNode = null;
            foreach (TreeNode node in resourceNode.Nodes) {
                if (node.Text == row.NameGroup) {
                    groupNode = node;
                    break;
                }
            }
            if (groupNode == null) {
                groupNode = new TreeNode(row.NameGroup);
                groupNode.Tag = new ResourceGroup() { Name = row.NameGroup, res_id = row.res_id };
                resourceNode.Nodes.Add(groupNode);
            }
            TreeNode parameterNode = null;
            foreach (TreeNode node in groupNode.Nodes) {
                if (node.Text == row.Name) {
                    parameterNode = node;
                    break;
                }
            }
            if (parameterNode == null) {
                parameterNode = new TreeNode(row.Name);
                groupNode.Nodes.Add(parameterNode);
                // The new ParameterResource has no binding row yet. It gets one when StorePattern
                // writes it.
                parameterNode.Tag = new ParameterResource((Ds.ParamResPlcRep_cntRow)null, row);
                parameterNode.EnsureVisible();
            }
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        private void addParameterResource_Click(object sender, EventArgs e) {
            Ds.ParametrResourseRow row = (Ds.ParametrResourseRow)((ToolStripMenuItem)sender).Tag;
            addParameterResourceNode(row);
        }

        /// <summary>
        /// Space, with a ParameterResource selected in tvTreeRes and a ParamResRelation selected in
        /// tvParameters, binds the parameter side to that resource. Both nodes are painted red and
        /// their selections are stored and cleared, and TreeView_KeyUp restores them. A later hover
        /// resets the red colour. For a Parameter or PatternFormulaParameter whose type code is 3,
        /// 4, 20, 26 or 29, the same id is also copied into AdditionProp2.
        /// </summary>
        private void TreeView_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Space && tvTreeRes.SelectedNode != null && tvParameters.SelectedNode != null && tvTreeRes.SelectedNode.Tag is ParameterResource && tvParameters.SelectedNode.Tag is ParamResRelation) {
                ParamResRelation relation = (ParamResRelation)tvParameters.SelectedNode.Tag;
                ParameterResource resource = (ParameterResource)tvTreeRes.SelectedNode.Tag;
                relation.ParamResId = resource.ParamRes_id;
                // Assigning the same object again makes the grid reread its properties, so the new
                // ParamResId shows at once.
                pgParameters.SelectedObject = pgParameters.SelectedObject;
                tvTreeRes.SelectedNode.BackColor = Color.Red;
                tvParameters.SelectedNode.BackColor = Color.Red;
                sourceParameterResourceSelectedNode = tvTreeRes.SelectedNode;
                targetParameterResourceSelectedNode = tvParameters.SelectedNode;
                tvTreeRes.SelectedNode = null;
                tvParameters.SelectedNode = null;
                if (relation is Parameter || relation is PatternFormulaParameter) {
                    ParameterType parameterType = default(ParameterType);
                    if (relation is Parameter) {
                        parameterType = ((Parameter)relation).ParameterInfo.type_data;
                    }
                    if (relation is PatternFormulaParameter) {
                        parameterType = ((PatternFormulaParameter)relation).type_data;
                    }
                    int typeCode = (int)parameterType;
                    if (typeCode == 3 || typeCode == 4 || typeCode == 20 || typeCode == 26 || typeCode == 29) {
                        if (relation is Parameter) {
                            ((Parameter)relation).ParameterInfo.AdditionProp2 = relation.ParamResId;
                        }
                        if (relation is PatternFormulaParameter) {
                            ((PatternFormulaParameter)relation).AdditionProp2 = relation.ParamResId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restoring the selections raises BeforeSelect on both trees, which puts their Tags back
        /// in the grids.
        /// </summary>
        private void TreeView_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Space && sourceParameterResourceSelectedNode != null && targetParameterResourceSelectedNode != null) {
                tvTreeRes.SelectedNode = sourceParameterResourceSelectedNode;
                tvParameters.SelectedNode = targetParameterResourceSelectedNode;
                sourceParameterResourceSelectedNode = null;
                targetParameterResourceSelectedNode = null;
            }
        }

        /// <summary>
        /// The default name numbers the formula after the current count; with two formulas present
        /// the new one ends in 3.
        /// </summary>
        private void tsmiAddFormula_Click(object sender, EventArgs e) {
            TreeNode formulasNode = (TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag;
            TreeNode formulaNode = new TreeNode("Формула" + (formulasNode.Nodes.Count + 1).ToString());
            formulaNode.Tag = new PatternFormula(formulaNode.Text);
            formulaNode.ContextMenuStrip = cmsFormula;
            formulasNode.Nodes.Add(formulaNode);
            tvParameters.SelectedNode = formulaNode;
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        private void tsmiFormulaDelete_Click(object sender, EventArgs e) {
            ((TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag).Remove();
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        private void setChilds(object obj) {
            setChilds(obj, -1);
        }

        /// <summary>
        /// Uses reflection: if the object has a public field named Childs, the non-public instance
        /// field id of that field's value is set to id. The single-argument overload passes -1.
        /// </summary>
        private void setChilds(object obj, int id) {
            if (obj == null) {
                return;
            }
            FieldInfo field = obj.GetType().GetField("Childs");
            if (field != null) {
                object value = field.GetValue(obj);
                value.GetType().InvokeMember("id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField, null, value, new object[] { id });
            }
        }

        /// <summary>
        /// Walks every node, children first. For each Tag it sets PatternId to the given id and
        /// resets prrep_id and GroupId to 0, and it applies setChilds to the Tag and to its
        /// ParameterInfo object. Properties are found by name, so any Tag type with those names is
        /// affected, and the objects no longer carry the ids of the pattern they were loaded from.
        /// </summary>
        private void clearModelData(TreeNodeCollection nodes, int patternId) {
            foreach (TreeNode node in nodes) {
                clearModelData(node.Nodes, patternId);
                object tag = node.Tag;
                if (tag != null) {
                    setChilds(tag);
                    PropertyInfo property = tag.GetType().GetProperty("PatternId");
                    if (property != null) {
                        property.SetValue(tag, patternId, null);
                    }
                    property = tag.GetType().GetProperty("prrep_id");
                    if (property != null) {
                        property.SetValue(tag, 0, null);
                    }
                    property = tag.GetType().GetProperty("GroupId");
                    if (property != null) {
                        property.SetValue(tag, 0, null);
                    }
                    property = tag.GetType().GetProperty("ParameterInfo");
                    if (property != null) {
                        tag = property.GetValue(tag, null);
                        setChilds(tag);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Tags of the direct children that have one. While recursing it fills each
        /// model object's child arrays from its own children: resource groups, parameter resources,
        /// subgroups and parameters, formula values, and formula parameters. The recursive result
        /// is used only for those side effects. ArrayList.ToArray(Type) throws InvalidCastException
        /// if a child Tag has another type, so a Resource node may hold only ResourceGroup
        /// children, and so on.
        /// </summary>
        private ArrayList parseTreeNode(TreeNode row) {
            ArrayList data = new ArrayList();
            foreach (TreeNode tr in row.Nodes) {
                if (tr.Tag != null) {
                    data.Add(tr.Tag);
                    parseTreeNode(tr);
                }
            }
            if (row.Tag is Resource) {
                (row.Tag as Resource).Groups = (ResourceGroup[])data.ToArray(typeof(ResourceGroup));
            }
            if (row.Tag is ResourceGroup) {
                (row.Tag as ResourceGroup).ParameterResources = (ParameterResource[])data.ToArray(typeof(ParameterResource));
            }
            if (row.Tag is ParameterGroup) {
                ArrayList ar = data;
                List<ParameterGroup> pgs = new List<ParameterGroup>();
                List<Parameter> pps = new List<Parameter>();
                foreach (object o in ar) {
                    if (o is ParameterGroup) {
                        pgs.Add(o as ParameterGroup);
                    }
                    if (o is Parameter) {
                        pps.Add(o as Parameter);
                    }
                }
                (row.Tag as ParameterGroup).Groups = pgs.ToArray();
                (row.Tag as ParameterGroup).Parameters = pps.ToArray();
            }
            if (row.Tag is Parameter) {
                (row.Tag as Parameter).ParameterFormulValues = (ParameterFormulValue[])data.ToArray(typeof(ParameterFormulValue));
            }
            if (row.Tag is PatternFormula) {
                (row.Tag as PatternFormula).PatternFormulaParameters = (PatternFormulaParameter[])data.ToArray(typeof(PatternFormulaParameter));
            }
            return data;
        }

        /// <summary>
        /// Copies the selected pattern to a new database pattern whose name gets the cnstDraftCopy
        /// prefix. The ids in both trees are reset to the new pattern, and StorePattern writes the
        /// whole tree as that pattern's content. The source pattern's rows are not written, so in
        /// the database it stays as last saved, while its in-memory object is re-pointed at the
        /// copy. The list is reloaded and its last root node selected.
        /// </summary>
        private void tsmiChangeReportType_Click(object sender, EventArgs e) {
            int placeType = ((PlaceTypeComboBoxItem)cbPlaceTypes.SelectedItem).TypeId;
            Pattern dt = (Pattern)tvPatterns.SelectedNode.Tag;
            if (dt == null) {
                dt = new Pattern();
            }
            dt.Name = BDConfigTepl.ConstField.cnstDraftCopy + dt.Name;
            int pattern_id = reportManager.CreatePattern(dt.Name, String.Empty, placeType);
            // The ids must be cleared before PatternId changes and StorePattern runs, so the saved
            // rows belong to the new pattern.
            clearModelData(tvTreeRes.Nodes, pattern_id);
            clearModelData(tvParameters.Nodes, pattern_id);
            ((Pattern)tvPatterns.SelectedNode.Tag).PatternId = pattern_id;
            StorePattern();
            LoadPatterns(placeType);
            tvPatterns.SelectedNode = tvPatterns.Nodes[tvPatterns.Nodes.Count - 1];
        }

        /// <summary>
        /// Like tsmiChangeReportType_Click, but the copy becomes a child of the current pattern:
        /// parent_pat_id is set to the old id before PatternId moves to the new one, so
        /// LoadPatterns shows it under its parent.
        /// </summary>
        private void tsmiChangeStatus_Click(object sender, EventArgs e) {
            int placeType = ((PlaceTypeComboBoxItem)cbPlaceTypes.SelectedItem).TypeId;
            int pattern_id = reportManager.CreatePattern(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_NEW_PATTERN_RR, String.Empty, placeType);
            clearModelData(tvTreeRes.Nodes, pattern_id);
            clearModelData(tvParameters.Nodes, pattern_id);
            Pattern dt = (Pattern)tvPatterns.SelectedNode.Tag;
            dt.parent_pat_id = dt.PatternId;
            dt.PatternId = pattern_id;
            StorePattern();
            LoadPatterns(placeType);
            tvPatterns.SelectedNode = tvPatterns.Nodes[tvPatterns.Nodes.Count - 1];
        }

        /// <summary>
        /// Attached to tvPatterns MouseDown. A right click on empty space, where there is no node,
        /// opens the pattern-creation and import/export menu at the pointer.
        /// </summary>
        private void TreeView_MouseClick(object sender, MouseEventArgs e) {
            TreeView tv = (TreeView)sender;
            TreeViewHitTestInfo hti = tv.HitTest(e.Location);
            if (e.Button == MouseButtons.Right && hti.Node == null) {
                cmsWhiteAreaClick.Show((Control)sender, e.Location);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e) {
            StorePattern();
            ((Pattern)tvPatterns.SelectedNode.Tag).changed = false;
        }

        /// <summary>
        /// Reuses tvPatterns_AfterSelect with a detached node to load the given pattern into the
        /// visible trees and the pattern grid, then turns the trees into the pattern's object graph
        /// for serialization. The ids are reset with a fixed pattern id of 1, so exported data does
        /// not carry database ids.
        /// </summary>
        private void savePatternStructure(Pattern pattern) {
            TreeNode tn = new TreeNode();
            tn.Tag = pattern;
            TreeViewEventArgs tvd = new TreeViewEventArgs(tn);
            tvPatterns_AfterSelect(this, tvd);
            int patternId = 1;
            clearModelData(tvTreeRes.Nodes, patternId);
            clearModelData(tvParameters.Nodes, patternId);
            if (tvTreeRes.Nodes.Count > 0) {
                ArrayList rs = parseTreeNode(tvTreeRes.Nodes[0]);
                pattern.Prototype = (Resource[])rs.ToArray(typeof(Resource));
            }
            // The parameter part is read only when both the InstRep node and the formulas node
            // exist, which are children 0 and 1.
            if (tvParameters.Nodes.Count > 0 && tvParameters.Nodes[0].Nodes.Count > 1) {
                ArrayList ar = parseTreeNode(tvParameters.Nodes[0].Nodes[0]);
                List<ParameterGroup> pgs = new List<ParameterGroup>();
                List<Parameter> pps = new List<Parameter>();
                foreach (object o in ar) {
                    if (o is ParameterGroup) {
                        pgs.Add((ParameterGroup)o);
                    }
                    if (o is Parameter) {
                        pps.Add((Parameter)o);
                    }
                }
                pattern.ParameterGroups = pgs.ToArray();
                pattern.Parameters = pps.ToArray();
                ar = parseTreeNode(tvParameters.Nodes[0].Nodes[1]);
                pattern.Formulas = (PatternFormula[])ar.ToArray(typeof(PatternFormula));
            }
        }

        /// <summary>
        /// Asks for the target file first, and cancelling writes nothing. When pat_id is given,
        /// only that pattern is considered. Only root patterns, those with a null parent_pat_id,
        /// are exported, each with its direct children as SubPatterns, so asking for a child
        /// pattern's id writes an empty list. Each exported pattern passes through the visible
        /// trees, which end up showing the last one.
        /// </summary>
        private void createXML(Pattern[] pattern, String name, int? pat_id) {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = name;
            sfd.Filter = ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_XML_File_Filter;
            if (sfd.ShowDialog() != DialogResult.OK) {
                return;
            }
            List<Pattern> ls = new List<Pattern>();
            foreach (Pattern pt in pattern) {
                if (pat_id != null && pat_id != pt.PatternId) {
                    continue;
                }
                if (pt.parent_pat_id == null) {
                    savePatternStructure(pt);
                    ls.Add(pt);
                    List<Pattern> ls1 = new List<Pattern>();
                    foreach (Pattern pt1 in pattern) {
                        if (pt.PatternId == pt1.parent_pat_id) {
                            savePatternStructure(pt1);
                            ls1.Add(pt1);
                        }
                    }
                    pt.SubPatterns = ls1.ToArray();
                }
            }
            String xxx = XmlSerialization.ToXml(ls.ToArray());
            File.WriteAllText(sfd.FileName, xxx);
        }

        /// <summary>
        /// The suggested file name is the pattern name followed by the XML extension.
        /// </summary>
        private void tsmiExportSelected_Click(object sender, EventArgs e) {
            Pattern curV = (Pattern)tvPatterns.SelectedNode.Tag;
            string bb = curV.Name + ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_XML_File_Extention;
            createXMLByPatternSet(curV.PatternId, bb);
        }

        /// <summary>
        /// Rebuilds the parameter subtree from an imported object graph: groups recursively first,
        /// then parameters with their formula value children. The caller sorts the result.
        /// </summary>
        private void addTreeNode(TreeNode tn, ParameterGroup[] pgs, Parameter[] pps) {
            foreach (ParameterGroup pg in pgs) {
                TreeNode tnoder = new TreeNode(pg.Name);
                tnoder.NodeFont = new Font(tn.TreeView.Font, FontStyle.Bold);
                tnoder.Tag = pg;
                tnoder.ContextMenuStrip = cmsParameterGroup;
                tn.Nodes.Add(tnoder);
                tnoder.Expand();
                addTreeNode(tnoder, pg.Groups, pg.Parameters);
            }
            foreach (Parameter pg in pps) {
                TreeNode tnParameter = new TreeNode(pg.Name);
                tnParameter.Tag = pg;
                tnParameter.ContextMenuStrip = cmsParameter;
                tn.Nodes.Add(tnParameter);
                foreach (ParameterFormulValue pfv in pg.ParameterFormulValues) {
                    TreeNode formVal = new TreeNode(pfv.Name);
                    formVal.ForeColor = Color.DarkGray;
                    formVal.Tag = pfv;
                    formVal.ContextMenuStrip = cmsFormulaValue;
                    tnParameter.Nodes.Add(formVal);
                }
            }
        }

        private void addTreeNodeFormulas(TreeNode tnParameters, PatternFormula[] pfs) {
            foreach (PatternFormula pg in pfs) {
                TreeNode tnParameter = new TreeNode(pg.Name_id);
                tnParameter.ContextMenuStrip = cmsFormula;
                tnParameter.Tag = pg;
                tnParameters.Nodes.Add(tnParameter);
                foreach (PatternFormulaParameter pfv in pg.PatternFormulaParameters) {
                    TreeNode formVal = new TreeNode(pfv.Name);
                    formVal.Tag = pfv;
                    formVal.ForeColor = Color.DarkGray;
                    tnParameter.Nodes.Add(formVal);
                }
            }
        }

        /// <summary>
        /// Puts an imported pattern into the tree and the database. When create is false, or
        /// nothing usable is selected, a new placeholder node is added and selected; its null Tag
        /// makes AfterSelect return early. When create is true and a pattern is selected, the
        /// imported pattern takes that pattern's name and id and so overwrites it. Both trees are
        /// then rebuilt from the object graph and saved at once.
        /// </summary>
        private void setPropertiesByPatterns(Pattern pattern, bool create) {
            if (!create || tvPatterns.SelectedNode == null || tvPatterns.SelectedNode.Tag == null) {
                tvPatterns.Nodes.Add(new TreeNode(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_NEW_PATTERN_RR));
                tvPatterns.SelectedNode = tvPatterns.Nodes[tvPatterns.Nodes.Count - 1];
            }
            if (create && pattern != null && tvPatterns.SelectedNode.Tag != null) {
                Pattern prPat = (Pattern)tvPatterns.SelectedNode.Tag;
                pattern.Name = prPat.Name;
                pattern.PatternId = prPat.PatternId;
                // Child objects get the selected pattern's id through reflection.
                setChilds(pattern, prPat.PatternId);
            }
            tvPatterns.SelectedNode.Tag = pattern;
            tvTreeRes.Nodes.Clear();
            TreeNode reportNode = new TreeNode(pattern.Name);
            tvTreeRes.Nodes.Add(reportNode);
            foreach (Resource prototypeFrom in pattern.Prototype) {
                TreeNode rootNode = new TreeNode();
                rootNode.Text = prototypeFrom.Name;
                rootNode.Tag = prototypeFrom;
                reportNode.Nodes.Add(rootNode);
                foreach (ResourceGroup group in prototypeFrom.Groups) {
                    TreeNode groupNode = new TreeNode(group.Name);
                    groupNode.Tag = group;
                    rootNode.Nodes.Add(groupNode);
                    foreach (ParameterResource prototype in group.ParameterResources) {
                        TreeNode prototypeNode = new TreeNode();
                        prototypeNode.Text = prototype.Name;
                        prototypeNode.ToolTipText = prototype.Comment;
                        prototypeNode.Tag = prototype;
                        groupNode.Nodes.Add(prototypeNode);
                    }
                }
            }
            reportNode.Expand();
            tvParameters.Nodes.Clear();
            TreeNode reportNode1 = new TreeNode(pattern.Name);
            tvParameters.Nodes.Add(reportNode1);

            TreeNode reportNode2 = new TreeNode(BDConfigTepl.ConstField.cnstTreeInstRep);
            reportNode2.ContextMenuStrip = cmsInstRep;
            ParameterGroup pg000 = new ParameterGroup();
            pg000.Name = reportNode2.Text;
            // This time the InstRep node gets a ParameterGroup named after its text, so
            // storeParameterNodes writes it as a group.
            reportNode2.Tag = pg000;
            reportNode2.NodeFont = new Font(tvParameters.Font, FontStyle.Bold);
            reportNode1.Nodes.Add(reportNode2);
            addTreeNode(reportNode2, pattern.ParameterGroups, pattern.Parameters);
            ReorderPatternNodes(reportNode2.Nodes);

            TreeNode reportNode3 = new TreeNode(BDConfigTepl.ConstField.cnstTreeFlagFun);
            reportNode3.NodeFont = new Font(tvParameters.Font, FontStyle.Bold);
            reportNode3.ContextMenuStrip = cmsFormulas;
            reportNode1.Nodes.Add(reportNode3);
            addTreeNodeFormulas(reportNode3, pattern.Formulas);

            reportNode1.Expand();
            reportNode1.Nodes[0].Expand();
            reportNode3.Expand();
            // Saves through StorePattern, which writes the pattern held by the current selection,
            // the one just filled in above.
            saveToolStripMenuItem_Click(null, null);
        }

        private void loadFromFile(bool ClearExisting) {
            loadFromFile(ClearExisting, false);
        }

        /// <summary>
        /// Reads and deserializes the chosen file. When deleteAllFirst is set and the file holds
        /// patterns, every pattern in the unfiltered list is deleted before import. Each root
        /// pattern is imported with ClearExisting as its create flag. Its SubPatterns follow as new
        /// nodes, with parent_pat_id set to the root's PatternId after the root has been stored.
        /// </summary>
        private void loadFromFile(bool ClearExisting, bool deleteAllFirst) {
            OpenFileDialog oFindVariables = new OpenFileDialog();
            oFindVariables.Filter = ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_XML_File_Filter;
            if (oFindVariables.ShowDialog() != DialogResult.OK) {
                return;
            }
            Pattern[] pat;
            string strxml = File.ReadAllText(oFindVariables.FileName);
            pat = (Pattern[])XmlSerialization.FromXml(strxml, typeof(Pattern[]));
            if (deleteAllFirst) {
                if (pat == null) {
                    return;
                }
                foreach (Ds.PaternRep_cntRow cr in reportManager.LoadReportList()) {
                    reportManager.DeletePattern(cr.pat_id);
                }
            }
            tvPatterns.BeginUpdate();
            tvTreeRes.BeginUpdate();
            tvParameters.BeginUpdate();
            foreach (Pattern pt in pat) {
                setPropertiesByPatterns(pt, ClearExisting);
                // Sub-patterns are processed after their root has been stored, so they take the
                // root's current PatternId as parent.
                foreach (Pattern pt1 in pt.SubPatterns) {
                    pt1.parent_pat_id = pt.PatternId;
                    this.setPropertiesByPatterns(pt1, false);
                }
            }
            tvPatterns.EndUpdate();
            tvTreeRes.EndUpdate();
            tvParameters.EndUpdate();
        }

        /// <summary>
        /// Imports into the selected pattern: with create set, each root pattern in the file is
        /// written into whichever node is selected at that moment. The list is then reloaded and
        /// the pattern with the remembered id is selected again, searching root nodes only.
        /// </summary>
        private void tsmiAddFilteredFromXML_Click(object sender, EventArgs e) {
            int idOld = ((Pattern)tvPatterns.SelectedNode.Tag).PatternId;
            loadFromFile(true);
            int placeType = ((PlaceTypeComboBoxItem)cbPlaceTypes.SelectedItem).TypeId;
            LoadPatterns(placeType);
            foreach (TreeNode tn in tvPatterns.Nodes) {
                if (tn.Tag is Pattern && ((Pattern)tn.Tag).PatternId == idOld) {
                    tvPatterns.SelectedNode = tn;
                    break;
                }
            }
        }

        /// <summary>
        /// The default file name is a fixed prefix, then the database name, then the XML extension.
        /// </summary>
        private void allExportAsXML() {
            createXMLByPatternSet(null, "Шаблоны_" + reportManager.GetDatabaseName() + ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_XML_File_Extention);
        }

        /// <summary>
        /// Loads every pattern, ignoring the current filter, together with its linked place types.
        /// createXML then asks for the file, so this loading happens even if the dialog is
        /// cancelled.
        /// </summary>
        private void createXMLByPatternSet(int? pat_id, String name) {
            List<Pattern> ps = new List<Pattern>();
            foreach (Ds.PaternRep_cntRow pt in reportManager.LoadReportList()) {
                Pattern patternResult = new Pattern(pt);
                foreach (Ds.PaternToPlcRow dr in reportManager.GetPaternToPlc(patternResult.PatternId)) {
                    if (!patternResult.ObjectTypes.SelectedTypes.Contains(dr.typ_id)) {
                        patternResult.ObjectTypes.SelectedTypes.Add(dr.typ_id);
                    }
                }
                ps.Add(patternResult);
            }
            createXML(ps.ToArray(), name, pat_id);
        }

        private void allExportForLoadToClients(object sender, EventArgs e) {
            allExportAsXML();
        }

        /// <summary>
        /// All patterns are deleted, not only those of the current filter, and this happens after
        /// the file is chosen and read.
        /// </summary>
        private void tsmiImportEdsSchema_Click(object sender, EventArgs e) {
            // Nothing runs unless OK is chosen. After that, loadFromFile passes create as false,
            // so each imported pattern is added as a new node and a new pattern.
            if (MessageBox.Show(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_DialogConfirmation_Delete_all_schemes, ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_Confirmation, MessageBoxButtons.OKCancel) != DialogResult.OK) {
                return;
            }
            this.loadFromFile(false, true);
            int placeType = ((PlaceTypeComboBoxItem)cbPlaceTypes.SelectedItem).TypeId;
            LoadPatterns(placeType);
        }

        /// <summary>
        /// Imports the file as new patterns, with create false and nothing deleted, then reloads
        /// the list with the place type read before the import.
        /// </summary>
        private void tsmiRefresh_Click(object sender, EventArgs e) {
            int placeType = ((PlaceTypeComboBoxItem)cbPlaceTypes.SelectedItem).TypeId;
            loadFromFile(false);
            LoadPatterns(placeType);
        }

        /// <summary>
        /// Sets the formula value's binding to 0, which also disables this menu the next time it
        /// opens.
        /// </summary>
        private void bindClearToolStripClickedPF(object sender, EventArgs e) {
            ((ParameterFormulValue)((TreeNode)((ContextMenuStrip)((ToolStripDropDownItem)sender).Owner).Tag).Tag).ParamResId = 0;
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        /// <summary>
        /// The menu is enabled unless ParamResId is 0. A value left at -1 when its formula was
        /// parsed still gets an enabled menu.
        /// </summary>
        private void CanOpenToolStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            ContextMenuStrip contextMenuStrip = (ContextMenuStrip) sender;
            TreeNode nodeSelected = (TreeNode) contextMenuStrip.Tag;
            contextMenuStrip.Enabled = ((ParameterFormulValue) nodeSelected.Tag).ParamResId != 0;
        }

        /// <summary>
        /// DragEventArgs carries screen coordinates, so they are converted before the hit test.
        /// </summary>
        private TreeNode getTreeNodeAt(TreeView treeView, DragEventArgs e) {
            Point point = treeView.PointToClient(new Point(e.X, e.Y));
            return treeView.HitTest(point).Node;
        }

        /// <summary>
        /// True for the tree root and its direct children, the InstRep and formulas nodes. These
        /// are neither dragged as groups nor used as drop targets.
        /// </summary>
        private bool chldIsTop(TreeNode newChild) {
            return newChild.Parent == null || newChild.Parent.Parent == null;
        }

        /// <summary>
        /// A drop onto the dragged node or into its own subtree is refused by the ancestor walk,
        /// which prevents a node from becoming its own descendant. The target is never top-level,
        /// because DragOver allows Move only below depth one, so targetNode.Parent exists.
        /// </summary>
        private void TvParameters_DragDrop(object sender, DragEventArgs e) {
            if (e.Effect != DragDropEffects.Move) {
                return;
            }
            // Get the tree view
            TreeView tvNew = (TreeView)sender;
            // Get the target node
            TreeNode targetNode = getTreeNodeAt(tvNew, e);
            // Get the source node
            TreeNode sourceNode = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            // Exit if no target or source
            if (targetNode == null || sourceNode == null) {
                return;
            }

            for (TreeNode n = targetNode; n != null; n = n.Parent) {
                if (n == sourceNode) {
                    return;
                }
            }
            // Remove the node from the tree
            sourceNode.Remove();
            // Hovering more than 1200 ms after the drag began drops into a group as its first
            // child; a quicker drop places the node before the target as its sibling. Example: a
            // parameter released on a group after 1.5 s becomes the group's first child, and after
            // 0.5 s it lands just above the group.
            if (targetNode.Tag is ParameterGroup && dragWatch.ElapsedMilliseconds > 1200) {
                targetNode.Nodes.Insert(0, sourceNode);
            } else {
                targetNode.Parent.Nodes.Insert(targetNode.Index, sourceNode);
            }

            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }

        /// <summary>
        /// Only groups below the top levels and parameters can be dragged. Formulas, formula values
        /// and the fixed top nodes are not. The stopwatch restarts at each drag start for the drop
        /// timing.
        /// </summary>
        private void TvParameters_ItemDrag(object sender, ItemDragEventArgs e) {
            TreeView tv = (TreeView)sender;            
            // Get drag node
            TreeNode draggedNode = (TreeNode)e.Item;
            if (draggedNode.Tag == null) {
                return;
            }
            if (draggedNode.Tag is ParameterGroup) {
                if (chldIsTop(draggedNode)) {
                    return;
                }
                dragWatch.Restart();
                tv.DoDragDrop(e.Item, DragDropEffects.All);
            } else if (draggedNode.Tag is Parameter) {
                dragWatch.Restart();
                tv.DoDragDrop(e.Item, DragDropEffects.All);
            }
        }

        private void TvParameters_DragOver(object sender, DragEventArgs e) {
            // Retrieve the node at the mouse position.
            TreeNode targetNode = getTreeNodeAt((TreeView)sender, e);
            // Confirm that the node at the coordinate is not the dragged node
            // and that target node isn't null (for example if you drag outside the control)
            TreeNode sourceNode = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            // The target must differ from the dragged node and lie below the top levels. Selecting
            // it shows the user where the drop will go, and it also puts its Tag in the parameter
            // grid.
            if (targetNode != null && targetNode != sourceNode) {
                // Select the node currently under the cursor
                if (!chldIsTop(targetNode) || targetNode.Tag is int) {
                    // Feedback that target is changable
                    e.Effect = DragDropEffects.Move;
                    targetNode.TreeView.SelectedNode = targetNode;
                    return;
                }
            }
            // Feedback taht target is not changable
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Flattens one level under the InstRep node. That node must have exactly one child, whose
        /// text is the InstRep caption or the default new-group caption, and every child of that
        /// node moves up, keeping its order, before the emptied node is removed. Moved groups and
        /// parameters get their new parent ids at the next save.
        /// </summary>
        private void удалитьЛишниеСвязиToolStripMenuItem_Click(object sender, EventArgs e) {
            // Проверяем не пустое ли дерево 
            if (tvParameters.Nodes.Count == 0 || tvParameters.Nodes[0].Nodes.Count == 0) {
                MessageBox.Show(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_ThereAreNoChildNodes);
                return;
            }
            // Выбираем первый название 
            TreeNode startFrom = tvParameters.Nodes[0].Nodes[0];
            // Проверяем наличие дочерних элемнтов 
            if (startFrom.Nodes.Count == 0) {
                MessageBox.Show(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_TreesNodesDoNotExist);
                return;
            }
            // Проверяем одного из типов групп параметров - параметров схемы 
            if (startFrom.Nodes.Count != 1 || !((startFrom.Nodes[0].Text == BDConfigTepl.ConstField.cnstTreeInstRep) || (startFrom.Nodes[0].Text == BDConfigTepl.ConstField.cnstNewParameterGroup))) {
                MessageBox.Show(ru.drarilor.EnergoTree.Res.ConfigRep.fmEditorRep_TheTypeOfNodesIsWrongOrEmpty);
                return;
            }
            // Получаем ноду с параметрами
            TreeNode copyFrom = startFrom.Nodes[0];
            // Перенос нод из выбранной группы на уровень выше
            while (copyFrom.Nodes.Count > 0) {
                // The first remaining child is taken each time and appended, so for example
                // InstRep → [G] → [a, b] becomes InstRep → [a, b].
                TreeNode copyNode = copyFrom.Nodes[0];
                copyNode.Remove();
                startFrom.Nodes.Add(copyNode);                
            }
            copyFrom.Remove();
            (tvPatterns.SelectedNode.Tag as Pattern).changed = true;
        }
        #region KodeGenerator
        /// <summary>
        /// Designer layout. Note the wiring: tvPatterns MouseClick calls TreeView_MouseDown and its
        /// MouseDown calls TreeView_MouseClick, tvParameters MouseClick calls TreeView_MouseDown,
        /// and KeyDown and KeyUp on both right-hand trees share the Space binding handlers.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.tsmiInstRepAddGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.scMain = new System.Windows.Forms.SplitContainer();
            this.scPatterns = new System.Windows.Forms.SplitContainer();
            this.cbPlaceTypes = new System.Windows.Forms.ComboBox();
            this.lblPatterns = new System.Windows.Forms.Label();
            this.lblPlaceTypes = new System.Windows.Forms.Label();
            this.tvPatterns = new System.Windows.Forms.TreeView();
            this.pgPattern = new System.Windows.Forms.PropertyGrid();
            this.scRight = new System.Windows.Forms.SplitContainer();
            this.scResources = new System.Windows.Forms.SplitContainer();
            this.lblResources = new System.Windows.Forms.Label();
            this.tvTreeRes = new System.Windows.Forms.TreeView();
            this.pgTreeRes = new System.Windows.Forms.PropertyGrid();
            this.scParameters = new System.Windows.Forms.SplitContainer();
            this.tvParameters = new System.Windows.Forms.TreeView();
            this.lblParameters = new System.Windows.Forms.Label();
            this.pgParameters = new System.Windows.Forms.PropertyGrid();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.tsmiExport = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExportToClients = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExportAllXml = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExportSelectedOld = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiImport = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiImportOld = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiImportXml = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUpdateResources = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUpdateDeleteOld = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsParameterGroup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiGroupAddGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiGroupAddParameter = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiGroupDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsParameter = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiParameterDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiParameterBindClear = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsInstRep = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiInstRepAddParameter = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsPattern = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiPatternCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternSave = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternDraftCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternImportExport = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternExportSelected = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternImportFiltered = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternExportAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPatternClearImport = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRemoveHierarchy = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsTreeRes = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmsFormulas = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiAddFormula = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsFormula = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiFormulaDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsWhiteAreaClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiWhiteCreatePattern = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiWhiteImportExport = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiWhiteRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiWhiteExportAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiWhiteClearImport = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsFormulaValue = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiFormulaValueBindClear = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).BeginInit();
            this.scMain.Panel1.SuspendLayout();
            this.scMain.Panel2.SuspendLayout();
            this.scMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scPatterns)).BeginInit();
            this.scPatterns.Panel1.SuspendLayout();
            this.scPatterns.Panel2.SuspendLayout();
            this.scPatterns.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scRight)).BeginInit();
            this.scRight.Panel1.SuspendLayout();
            this.scRight.Panel2.SuspendLayout();
            this.scRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scResources)).BeginInit();
            this.scResources.Panel1.SuspendLayout();
            this.scResources.Panel2.SuspendLayout();
            this.scResources.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scParameters)).BeginInit();
            this.scParameters.Panel1.SuspendLayout();
            this.scParameters.Panel2.SuspendLayout();
            this.scParameters.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.cmsParameterGroup.SuspendLayout();
            this.cmsParameter.SuspendLayout();
            this.cmsInstRep.SuspendLayout();
            this.cmsPattern.SuspendLayout();
            this.cmsFormulas.SuspendLayout();
            this.cmsFormula.SuspendLayout();
            this.cmsWhiteAreaClick.SuspendLayout();
            this.cmsFormulaValue.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsmiInstRepAddGroup
            // 
            this.tsmiInstRepAddGroup.Name = "tsmiInstRepAddGroup";
            this.tsmiInstRepAddGroup.Size = new System.Drawing.Size(187, 22);
            this.tsmiInstRepAddGroup.Text = "Удалить связь";
            this.tsmiInstRepAddGroup.Click += new System.EventHandler(this.tsmiAddParameterGroup_Click);
            // 
            // scMain
            // 
            this.scMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scMain.Location = new System.Drawing.Point(0, 24);
            this.scMain.Name = "scMain";
            // 
            // scMain.Panel1
            // 
            this.scMain.Panel1.Controls.Add(this.scPatterns);
            // 
            // scMain.Panel2
            // 
            this.scMain.Panel2.Controls.Add(this.scRight);
            this.scMain.Size = new System.Drawing.Size(983, 463);
            this.scMain.SplitterDistance = 350;
            this.scMain.TabIndex = 0;
            // 
            // scPatterns
            // 
            this.scPatterns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scPatterns.Location = new System.Drawing.Point(0, 0);
            this.scPatterns.Name = "scPatterns";
            this.scPatterns.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scPatterns.Panel1
            // 
            this.scPatterns.Panel1.Controls.Add(this.cbPlaceTypes);
            this.scPatterns.Panel1.Controls.Add(this.lblPatterns);
            this.scPatterns.Panel1.Controls.Add(this.lblPlaceTypes);
            this.scPatterns.Panel1.Controls.Add(this.tvPatterns);
            // 
            // scPatterns.Panel2
            // 
            this.scPatterns.Panel2.Controls.Add(this.pgPattern);
            this.scPatterns.Size = new System.Drawing.Size(350, 463);
            this.scPatterns.SplitterDistance = 270;
            this.scPatterns.TabIndex = 0;
            // 
            // cbPlaceTypes
            // 
            this.cbPlaceTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbPlaceTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPlaceTypes.FormattingEnabled = true;
            this.cbPlaceTypes.Location = new System.Drawing.Point(12, 16);
            this.cbPlaceTypes.Name = "cbPlaceTypes";
            this.cbPlaceTypes.Size = new System.Drawing.Size(324, 21);
            this.cbPlaceTypes.TabIndex = 2;
            this.cbPlaceTypes.SelectedIndexChanged += new System.EventHandler(this.cbPlaceTypes_SelectedIndexChanged);
            // 
            // lblPatterns
            // 
            this.lblPatterns.AutoSize = true;
            this.lblPatterns.Location = new System.Drawing.Point(12, 44);
            this.lblPatterns.Name = "lblPatterns";
            this.lblPatterns.Size = new System.Drawing.Size(86, 13);
            this.lblPatterns.TabIndex = 1;
            this.lblPatterns.Text = "Список схем";
            // 
            // lblPlaceTypes
            // 
            this.lblPlaceTypes.AutoSize = true;
            this.lblPlaceTypes.Location = new System.Drawing.Point(12, 0);
            this.lblPlaceTypes.Name = "lblPlaceTypes";
            this.lblPlaceTypes.Size = new System.Drawing.Size(117, 13);
            this.lblPlaceTypes.TabIndex = 1;
            this.lblPlaceTypes.Text = "Типы объектов учета";
            // 
            // tvPatterns
            // 
            this.tvPatterns.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvPatterns.HideSelection = false;
            this.tvPatterns.Location = new System.Drawing.Point(0, 60);
            this.tvPatterns.Name = "tvPatterns";
            this.tvPatterns.ShowNodeToolTips = true;
            this.tvPatterns.Size = new System.Drawing.Size(350, 210);
            this.tvPatterns.TabIndex = 0;
            this.tvPatterns.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvPatterns_BeforeSelect);
            this.tvPatterns.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPatterns_AfterSelect);
            this.tvPatterns.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TreeView_MouseDown);
            this.tvPatterns.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TreeView_MouseClick);
            // 
            // pgPattern
            // 
            this.pgPattern.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgPattern.Location = new System.Drawing.Point(0, 0);
            this.pgPattern.Name = "pgPattern";
            this.pgPattern.Size = new System.Drawing.Size(350, 189);
            this.pgPattern.TabIndex = 0;
            this.pgPattern.ToolbarVisible = false;
            this.pgPattern.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgPattern_PropertyValueChanged);
            // 
            // scRight
            // 
            this.scRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scRight.Location = new System.Drawing.Point(0, 0);
            this.scRight.Name = "scRight";
            // 
            // scRight.Panel1
            // 
            this.scRight.Panel1.Controls.Add(this.scResources);
            // 
            // scRight.Panel2
            // 
            this.scRight.Panel2.Controls.Add(this.scParameters);
            this.scRight.Size = new System.Drawing.Size(629, 463);
            this.scRight.SplitterDistance = 315;
            this.scRight.TabIndex = 0;
            // 
            // scResources
            // 
            this.scResources.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scResources.Location = new System.Drawing.Point(0, 0);
            this.scResources.Name = "scResources";
            this.scResources.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scResources.Panel1
            // 
            this.scResources.Panel1.Controls.Add(this.lblResources);
            this.scResources.Panel1.Controls.Add(this.tvTreeRes);
            // 
            // scResources.Panel2
            // 
            this.scResources.Panel2.Controls.Add(this.pgTreeRes);
            this.scResources.Size = new System.Drawing.Size(315, 463);
            this.scResources.SplitterDistance = 270;
            this.scResources.TabIndex = 0;
            // 
            // lblResources
            // 
            this.lblResources.AutoSize = true;
            this.lblResources.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblResources.Location = new System.Drawing.Point(0, 0);
            this.lblResources.Name = "lblResources";
            this.lblResources.Size = new System.Drawing.Size(126, 13);
            this.lblResources.TabIndex = 1;
            this.lblResources.Text = "Ресурсы структуры схемы";
            // 
            // tvTreeRes
            // 
            this.tvTreeRes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvTreeRes.HideSelection = false;
            this.tvTreeRes.Location = new System.Drawing.Point(0, 16);
            this.tvTreeRes.Name = "tvTreeRes";
            this.tvTreeRes.Size = new System.Drawing.Size(315, 254);
            this.tvTreeRes.TabIndex = 0;
            this.tvTreeRes.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvTreeRes_BeforeSelect);
            this.tvTreeRes.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TreeView_KeyDown);
            this.tvTreeRes.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TreeView_KeyUp);
            this.tvTreeRes.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tvTreeRes_MouseClick);
            this.tvTreeRes.MouseLeave += new System.EventHandler(this.tvTreeRes_MouseLeave);
            this.tvTreeRes.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvTreeRes_MouseMove);
            // 
            // pgTreeRes
            // 
            this.pgTreeRes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgTreeRes.Location = new System.Drawing.Point(0, 0);
            this.pgTreeRes.Name = "pgTreeRes";
            this.pgTreeRes.Size = new System.Drawing.Size(315, 189);
            this.pgTreeRes.TabIndex = 0;
            this.pgTreeRes.ToolbarVisible = false;
            // 
            // scParameters
            // 
            this.scParameters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scParameters.Location = new System.Drawing.Point(0, 0);
            this.scParameters.Name = "scParameters";
            this.scParameters.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scParameters.Panel1
            // 
            this.scParameters.Panel1.Controls.Add(this.tvParameters);
            this.scParameters.Panel1.Controls.Add(this.lblParameters);
            // 
            // scParameters.Panel2
            // 
            this.scParameters.Panel2.Controls.Add(this.pgParameters);
            this.scParameters.Size = new System.Drawing.Size(310, 463);
            this.scParameters.SplitterDistance = 270;
            this.scParameters.TabIndex = 0;
            // 
            // tvParameters
            // 
            this.tvParameters.AllowDrop = true;
            this.tvParameters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvParameters.HideSelection = false;
            this.tvParameters.Location = new System.Drawing.Point(0, 16);
            this.tvParameters.Name = "tvParameters";
            this.tvParameters.ShowNodeToolTips = true;
            this.tvParameters.Size = new System.Drawing.Size(310, 254);
            this.tvParameters.TabIndex = 0;
            this.tvParameters.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvParameters_BeforeSelect);
            this.tvParameters.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TreeView_KeyDown);
            this.tvParameters.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TreeView_KeyUp);
            this.tvParameters.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TreeView_MouseDown);
            this.tvParameters.MouseLeave += new System.EventHandler(this.tvParameters_MouseLeave);
            this.tvParameters.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvParameters_MouseMove);
            // 
            // lblParameters
            // 
            this.lblParameters.AutoSize = true;
            this.lblParameters.Location = new System.Drawing.Point(3, 0);
            this.lblParameters.Name = "lblParameters";
            this.lblParameters.Size = new System.Drawing.Size(135, 13);
            this.lblParameters.TabIndex = 1;
            this.lblParameters.Text = "Схема формирования ОТ";
            // 
            // pgParameters
            // 
            this.pgParameters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgParameters.Location = new System.Drawing.Point(0, 0);
            this.pgParameters.Name = "pgParameters";
            this.pgParameters.Size = new System.Drawing.Size(310, 189);
            this.pgParameters.TabIndex = 0;
            this.pgParameters.ToolbarVisible = false;
            this.pgParameters.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.tvParameters_PropertyValueChanged);
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExport,
            this.tsmiImport,
            this.tsmiUpdate});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(983, 24);
            this.menuStrip.TabIndex = 1;
            this.menuStrip.Text = "menuStrip1";
            // 
            // tsmiExport
            // 
            this.tsmiExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExportToClients,
            this.tsmiExportAllXml,
            this.tsmiExportSelectedOld});
            this.tsmiExport.Name = "tsmiExport";
            this.tsmiExport.Size = new System.Drawing.Size(77, 20);
            this.tsmiExport.Text = "Экспорт";
            this.tsmiExport.Visible = false;
            // 
            // tsmiExportToClients
            // 
            this.tsmiExportToClients.Name = "tsmiExportToClients";
            this.tsmiExportToClients.Size = new System.Drawing.Size(283, 22);
            this.tsmiExportToClients.Text = "Отдать все на клиент для формирования";
            // 
            // tsmiExportAllXml
            // 
            this.tsmiExportAllXml.Name = "tsmiExportAllXml";
            this.tsmiExportAllXml.Size = new System.Drawing.Size(283, 22);
            this.tsmiExportAllXml.Text = "Експортировать все как ППОИ(ЕДИС 3.0.3)";
            // 
            // tsmiExportSelectedOld
            // 
            this.tsmiExportSelectedOld.Name = "tsmiExportSelectedOld";
            this.tsmiExportSelectedOld.Size = new System.Drawing.Size(283, 22);
            this.tsmiExportSelectedOld.Text = "Экспортировать выбранное как ПблСх(ЕДИС 2.0)";
            // 
            // tsmiImport
            // 
            this.tsmiImport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiImportOld,
            this.tsmiImportXml});
            this.tsmiImport.Name = "tsmiImport";
            this.tsmiImport.Size = new System.Drawing.Size(73, 20);
            this.tsmiImport.Text = "Импорт";
            this.tsmiImport.Visible = false;
            // 
            // tsmiImportOld
            // 
            this.tsmiImportOld.Name = "tsmiImportOld";
            this.tsmiImportOld.Size = new System.Drawing.Size(230, 22);
            this.tsmiImportOld.Text = "Импортировать ПблСх (ЕДИС 2.0)";
            // 
            // tsmiImportXml
            // 
            this.tsmiImportXml.Name = "tsmiImportXml";
            this.tsmiImportXml.Size = new System.Drawing.Size(230, 22);
            this.tsmiImportXml.Text = "Импортировать XML(ЕДИС 3.0.4)";
            // 
            // tsmiUpdate
            // 
            this.tsmiUpdate.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiUpdateResources,
            this.tsmiUpdateDeleteOld});
            this.tsmiUpdate.Name = "tsmiUpdate";
            this.tsmiUpdate.Size = new System.Drawing.Size(79, 20);
            this.tsmiUpdate.Text = "Обновить";
            this.tsmiUpdate.Visible = false;
            // 
            // tsmiUpdateResources
            // 
            this.tsmiUpdateResources.Name = "tsmiUpdateResources";
            this.tsmiUpdateResources.Size = new System.Drawing.Size(221, 22);
            this.tsmiUpdateResources.Text = "Обновить Ресурсы";
            this.tsmiUpdateResources.Click += new System.EventHandler(this.tsmiUpdateResources_Click);
            // 
            // tsmiUpdateDeleteOld
            // 
            this.tsmiUpdateDeleteOld.Name = "tsmiUpdateDeleteOld";
            this.tsmiUpdateDeleteOld.Size = new System.Drawing.Size(221, 22);
            this.tsmiUpdateDeleteOld.Text = "Обновить - Удалить старые схемы";
            // 
            // cmsParameterGroup
            // 
            this.cmsParameterGroup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiGroupAddGroup,
            this.tsmiGroupAddParameter,
            this.tsmiGroupDelete});
            this.cmsParameterGroup.Name = "contextMenuStrip1";
            this.cmsParameterGroup.Size = new System.Drawing.Size(188, 70);
            // 
            // tsmiGroupAddGroup
            // 
            this.tsmiGroupAddGroup.Name = "tsmiGroupAddGroup";
            this.tsmiGroupAddGroup.Size = new System.Drawing.Size(187, 22);
            this.tsmiGroupAddGroup.Tag = "";
            this.tsmiGroupAddGroup.Text = "Удалить связь";
            this.tsmiGroupAddGroup.Click += new System.EventHandler(this.tsmiAddParameterGroup_Click);
            // 
            // tsmiGroupAddParameter
            // 
            this.tsmiGroupAddParameter.Name = "tsmiGroupAddParameter";
            this.tsmiGroupAddParameter.Size = new System.Drawing.Size(187, 22);
            this.tsmiGroupAddParameter.Tag = "";
            this.tsmiGroupAddParameter.Text = "Добавить параметр";
            this.tsmiGroupAddParameter.Click += new System.EventHandler(this.tsmiAddParameter_Click);
            // 
            // tsmiGroupDelete
            // 
            this.tsmiGroupDelete.Name = "tsmiGroupDelete";
            this.tsmiGroupDelete.Size = new System.Drawing.Size(187, 22);
            this.tsmiGroupDelete.Tag = "";
            this.tsmiGroupDelete.Text = "Удалить группу";
            this.tsmiGroupDelete.Click += new System.EventHandler(this.tsmiParameterGroupDelete_Click);
            // 
            // cmsParameter
            // 
            this.cmsParameter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiParameterDelete,
            this.tsmiParameterBindClear});
            this.cmsParameter.Name = "contextMenuStrip1";
            this.cmsParameter.Size = new System.Drawing.Size(184, 48);
            // 
            // tsmiParameterDelete
            // 
            this.tsmiParameterDelete.Name = "tsmiParameterDelete";
            this.tsmiParameterDelete.Size = new System.Drawing.Size(183, 22);
            this.tsmiParameterDelete.Text = "Удалить парамерт";
            this.tsmiParameterDelete.Click += new System.EventHandler(this.tsmiParameterDelete_Click);
            // 
            // tsmiParameterBindClear
            // 
            this.tsmiParameterBindClear.Name = "tsmiParameterBindClear";
            this.tsmiParameterBindClear.Size = new System.Drawing.Size(183, 22);
            this.tsmiParameterBindClear.Text = "Удалить связь";
            this.tsmiParameterBindClear.Click += new System.EventHandler(this.bindClearToolStripClicked);
            // 
            // cmsInstRep
            // 
            this.cmsInstRep.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiInstRepAddGroup,
            this.tsmiInstRepAddParameter});
            this.cmsInstRep.Name = "cmsInstRep";
            this.cmsInstRep.Size = new System.Drawing.Size(188, 48);
            // 
            // tsmiInstRepAddParameter
            // 
            this.tsmiInstRepAddParameter.Name = "tsmiInstRepAddParameter";
            this.tsmiInstRepAddParameter.Size = new System.Drawing.Size(187, 22);
            this.tsmiInstRepAddParameter.Text = "Добавить параметр";
            this.tsmiInstRepAddParameter.Click += new System.EventHandler(this.tsmiAddParameter_Click);
            // 
            // cmsPattern
            // 
            this.cmsPattern.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiPatternCreate,
            this.tsmiPatternSave,
            this.tsmiPatternStatus,
            this.tsmiPatternDraftCopy,
            this.tsmiPatternDelete,
            this.tsmiPatternImportExport,
            this.tsmiRemoveHierarchy});
            this.cmsPattern.Name = "contextMenuStrip3";
            this.cmsPattern.Size = new System.Drawing.Size(208, 180);
            // 
            // tsmiPatternCreate
            // 
            this.tsmiPatternCreate.Name = "tsmiPatternCreate";
            this.tsmiPatternCreate.Size = new System.Drawing.Size(207, 22);
            this.tsmiPatternCreate.Text = "Создать шаблон";
            this.tsmiPatternCreate.Click += new System.EventHandler(this.tsiCreatePattern_Click);
            // 
            // tsmiPatternSave
            // 
            this.tsmiPatternSave.Name = "tsmiPatternSave";
            this.tsmiPatternSave.Size = new System.Drawing.Size(207, 22);
            this.tsmiPatternSave.Text = "Сохранить";
            this.tsmiPatternSave.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // tsmiPatternStatus
            // 
            this.tsmiPatternStatus.Name = "tsmiPatternStatus";
            this.tsmiPatternStatus.Size = new System.Drawing.Size(207, 22);
            this.tsmiPatternStatus.Text = "Изменить/ввести статус";
            this.tsmiPatternStatus.Click += new System.EventHandler(this.tsmiChangeReportType_Click);
            // 
            // tsmiPatternDraftCopy
            // 
            this.tsmiPatternDraftCopy.Name = "tsmiPatternDraftCopy";
            this.tsmiPatternDraftCopy.Size = new System.Drawing.Size(207, 22);
            this.tsmiPatternDraftCopy.Text = "Создать черновую копию";
            this.tsmiPatternDraftCopy.Click += new System.EventHandler(this.tsmiChangeStatus_Click);
            // 
            // tsmiPatternDelete
            // 
            this.tsmiPatternDelete.Name = "tsmiPatternDelete";
            this.tsmiPatternDelete.Size = new System.Drawing.Size(207, 22);
            this.tsmiPatternDelete.Text = "Удалить";
            this.tsmiPatternDelete.Click += new System.EventHandler(this.tsmiPatternDelete_Click);
            // 
            // tsmiPatternImportExport
            // 
            this.tsmiPatternImportExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiPatternExportSelected,
            this.tsmiPatternImportFiltered,
            this.tsmiPatternExportAll,
            this.tsmiPatternClearImport});
            this.tsmiPatternImportExport.Name = "tsmiPatternImportExport";
            this.tsmiPatternImportExport.Size = new System.Drawing.Size(207, 22);
            this.tsmiPatternImportExport.Text = "Импорт/Экспорт";
            // 
            // tsmiPatternExportSelected
            // 
            this.tsmiPatternExportSelected.Name = "tsmiPatternExportSelected";
            this.tsmiPatternExportSelected.Size = new System.Drawing.Size(219, 22);
            this.tsmiPatternExportSelected.Text = "Экспортировать выбранное";
            this.tsmiPatternExportSelected.Click += new System.EventHandler(this.tsmiExportSelected_Click);
            // 
            // tsmiPatternImportFiltered
            // 
            this.tsmiPatternImportFiltered.Name = "tsmiPatternImportFiltered";
            this.tsmiPatternImportFiltered.Size = new System.Drawing.Size(219, 22);
            this.tsmiPatternImportFiltered.Text = "Экспортировать все";
            this.tsmiPatternImportFiltered.Click += new System.EventHandler(this.tsmiAddFilteredFromXML_Click);
            // 
            // tsmiPatternExportAll
            // 
            this.tsmiPatternExportAll.Name = "tsmiPatternExportAll";
            this.tsmiPatternExportAll.Size = new System.Drawing.Size(219, 22);
            this.tsmiPatternExportAll.Text = "Импортировать";
            this.tsmiPatternExportAll.Click += new System.EventHandler(this.allExportForLoadToClients);
            // 
            // tsmiPatternClearImport
            // 
            this.tsmiPatternClearImport.Name = "tsmiPatternClearImport";
            this.tsmiPatternClearImport.Size = new System.Drawing.Size(219, 22);
            this.tsmiPatternClearImport.Text = "Очистить и импортировать";
            this.tsmiPatternClearImport.Click += new System.EventHandler(this.tsmiImportEdsSchema_Click);
            // 
            // tsmiRemoveHierarchy
            // 
            this.tsmiRemoveHierarchy.Name = "tsmiRemoveHierarchy";
            this.tsmiRemoveHierarchy.Size = new System.Drawing.Size(207, 22);
            this.tsmiRemoveHierarchy.Text = "Убрать лишнюю иерархию";
            this.tsmiRemoveHierarchy.Click += new System.EventHandler(this.удалитьЛишниеСвязиToolStripMenuItem_Click);
            // 
            // cmsTreeRes
            // 
            this.cmsTreeRes.Name = "contextMenuStrip2";
            this.cmsTreeRes.Size = new System.Drawing.Size(61, 4);
            // 
            // cmsFormulas
            // 
            this.cmsFormulas.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAddFormula});
            this.cmsFormulas.Name = "cmsFormulas";
            this.cmsFormulas.Size = new System.Drawing.Size(181, 26);
            // 
            // tsmiAddFormula
            // 
            this.tsmiAddFormula.Name = "tsmiAddFormula";
            this.tsmiAddFormula.Size = new System.Drawing.Size(180, 22);
            this.tsmiAddFormula.Text = "Добавить формулу";
            this.tsmiAddFormula.Click += new System.EventHandler(this.tsmiAddFormula_Click);
            // 
            // cmsFormula
            // 
            this.cmsFormula.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFormulaDelete});
            this.cmsFormula.Name = "cmsFormula";
            this.cmsFormula.Size = new System.Drawing.Size(119, 26);
            // 
            // tsmiFormulaDelete
            // 
            this.tsmiFormulaDelete.Name = "tsmiFormulaDelete";
            this.tsmiFormulaDelete.Size = new System.Drawing.Size(118, 22);
            this.tsmiFormulaDelete.Text = "Удалить";
            this.tsmiFormulaDelete.Click += new System.EventHandler(this.tsmiFormulaDelete_Click);
            // 
            // cmsWhiteAreaClick
            // 
            this.cmsWhiteAreaClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiWhiteCreatePattern,
            this.tsmiWhiteImportExport});
            this.cmsWhiteAreaClick.Name = "cmsWhiteAreaClick";
            this.cmsWhiteAreaClick.Size = new System.Drawing.Size(198, 48);
            // 
            // tsmiWhiteCreatePattern
            // 
            this.tsmiWhiteCreatePattern.Name = "tsmiWhiteCreatePattern";
            this.tsmiWhiteCreatePattern.Size = new System.Drawing.Size(197, 22);
            this.tsmiWhiteCreatePattern.Text = "Создать шаблон";
            this.tsmiWhiteCreatePattern.Click += new System.EventHandler(this.tsiCreatePattern_Click);
            // 
            // tsmiWhiteImportExport
            // 
            this.tsmiWhiteImportExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiWhiteRefresh,
            this.tsmiWhiteExportAll,
            this.tsmiWhiteClearImport});
            this.tsmiWhiteImportExport.Name = "tsmiWhiteImportExport";
            this.tsmiWhiteImportExport.Size = new System.Drawing.Size(197, 22);
            this.tsmiWhiteImportExport.Text = "Импорт/Экспорт";
            // 
            // tsmiWhiteRefresh
            // 
            this.tsmiWhiteRefresh.Name = "tsmiWhiteRefresh";
            this.tsmiWhiteRefresh.Size = new System.Drawing.Size(219, 22);
            this.tsmiWhiteRefresh.Text = "Экспортировать все";
            this.tsmiWhiteRefresh.Click += new System.EventHandler(this.tsmiRefresh_Click);
            // 
            // tsmiWhiteExportAll
            // 
            this.tsmiWhiteExportAll.Name = "tsmiWhiteExportAll";
            this.tsmiWhiteExportAll.Size = new System.Drawing.Size(219, 22);
            this.tsmiWhiteExportAll.Text = "Импортировать";
            this.tsmiWhiteExportAll.Click += new System.EventHandler(this.allExportForLoadToClients);
            // 
            // tsmiWhiteClearImport
            // 
            this.tsmiWhiteClearImport.Name = "tsmiWhiteClearImport";
            this.tsmiWhiteClearImport.Size = new System.Drawing.Size(219, 22);
            this.tsmiWhiteClearImport.Text = "Очистить и импортировать";
            this.tsmiWhiteClearImport.Click += new System.EventHandler(this.tsmiImportEdsSchema_Click);
            // 
            // cmsFormulaValue
            // 
            this.cmsFormulaValue.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFormulaValueBindClear});
            this.cmsFormulaValue.Name = "contextMenuStrip1";
            this.cmsFormulaValue.Size = new System.Drawing.Size(184, 26);
            this.cmsFormulaValue.Opening += new System.ComponentModel.CancelEventHandler(this.CanOpenToolStrip_Opening);
            // 
            // tsmiFormulaValueBindClear
            // 
            this.tsmiFormulaValueBindClear.Name = "tsmiFormulaValueBindClear";
            this.tsmiFormulaValueBindClear.Size = new System.Drawing.Size(183, 22);
            this.tsmiFormulaValueBindClear.Text = "Удалить связь";
            this.tsmiFormulaValueBindClear.Click += new System.EventHandler(this.bindClearToolStripClickedPF);
            // 
            // fmEditorRep
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(983, 487);
            this.Controls.Add(this.scMain);
            this.Controls.Add(this.menuStrip);
            this.KeyPreview = true;
            this.Name = "fmEditorRep";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ОТС : Формирование отчетов ОТ";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.fmEditorRep_Load);
            this.scMain.Panel1.ResumeLayout(false);
            this.scMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).EndInit();
            this.scMain.ResumeLayout(false);
            this.scPatterns.Panel1.ResumeLayout(false);
            this.scPatterns.Panel1.PerformLayout();
            this.scPatterns.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scPatterns)).EndInit();
            this.scPatterns.ResumeLayout(false);
            this.scRight.Panel1.ResumeLayout(false);
            this.scRight.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scRight)).EndInit();
            this.scRight.ResumeLayout(false);
            this.scResources.Panel1.ResumeLayout(false);
            this.scResources.Panel1.PerformLayout();
            this.scResources.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scResources)).EndInit();
            this.scResources.ResumeLayout(false);
            this.scParameters.Panel1.ResumeLayout(false);
            this.scParameters.Panel1.PerformLayout();
            this.scParameters.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scParameters)).EndInit();
            this.scParameters.ResumeLayout(false);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.cmsParameterGroup.ResumeLayout(false);
            this.cmsParameter.ResumeLayout(false);
            this.cmsInstRep.ResumeLayout(false);
            this.cmsPattern.ResumeLayout(false);
            this.cmsFormulas.ResumeLayout(false);
            this.cmsFormula.ResumeLayout(false);
            this.cmsWhiteAreaClick.ResumeLayout(false);
            this.cmsFormulaValue.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
