/*
 * Lets the user build a list of serial commands, each with port settings, a target slot or
 * address, a timeout, a delay and an expected reply, then runs that list in a loop, compares every
 * reply and shows per-command counters in a list view, optionally writing rows to CSV report files
 * that change name each hour. The command list lives in the static loggerList. btnAdd and
 * btnModify read it from the edit-page controls, and lstCmd_SelectedIndexChanged writes it back to
 * them. Modules from IOAPI.InterfaceContainer or from a bus search fill lstID, and picking one
 * pre-fills the editor. btnStart opens every command's UART and then calls runMonitor, which runs
 * on the UI thread and pumps messages with Application.DoEvents until runFlag is cleared by Stop,
 * a lost-config event or form closing. Lists and command files are saved and loaded as CSV through
 * Log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Reflection;
using IO;


namespace LANNOTRA
{
    public class frm_Logger : System.Windows.Forms.Form
    {

        /// <summary>
        /// COM number treated as the backplane bus. The port-selection handlers set it to 0 on
        /// Neptune and NeptunePro and to 1 on XP8K, WinCE and ET7084. btnAdd and btnModify compare
        /// usePort with it to decide whether a command targets a slot or a network address.
        /// </summary>
        static short backPlanePort = 0;
        /// <summary>
        /// Counts completed passes over the whole command list while not paused. btnStart resets it
        /// to zero.
        /// </summary>
        static UInt32 totalLoopCnt = 0;
        /// <summary>
        /// Loop condition of runMonitor. btnStop_Click, the Closing handler and a ConfigLost event
        /// clear it, and the loop ends at its next check after Application.DoEvents returns.
        /// </summary>
        static bool runFlag = false;
        /// <summary>
        /// Set only at the end of the Load handler. The EventCenter handlers show message boxes
        /// only once it is true, so events raised before the form has loaded are dropped.
        /// </summary>
        static bool activated = false;
        /// <summary>
        /// Name of the current command file. Save stores the chosen name as typed, and Load stores
        /// the part before the first dot. ".csv" is appended when the file is written or read, so
        /// the initial value writes "cmd_config.txt.csv".
        /// </summary>
        static string configFile = "cmd_config.txt";
        /// <summary>
        /// Folder of the current command file, ending in a backslash. btnModify re-saves the list
        /// here, and SaveFileMode writes configFile + "_FileConfig.csv" here.
        /// </summary>
        static string configPath = FileUtil.GetAppPath() + "cmd_config\\";
        /// <summary>
        /// Maps a baud-rate code to bits per second. Codes 3 to 10 give 1200 to 115200, and codes 0
        /// to 2 give 0. cboBaudrate lists the rates from fastest to slowest, so code = 10 -
        /// SelectedIndex: index 0 gives code 10 (115200) and index 7 gives code 3 (1200).
        /// </summary>
        static int[] baud = { 0, 0, 0, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        /// <summary>
        /// Timeout in ms for each cboTimeout index, in the same order as the combo items. Index 1
        /// gives 200 ms.
        /// </summary>
        static int[] timeoutArr = { 100, 200, 300, 500, 1000, 1500, 3000, 6000 };
        /// <summary>
        /// Delay before the next command, in the same order as the cboSpan items. The final -1
        /// marks a command that is sent only once per run. Up to index 6 it holds the same values
        /// as timeoutArr, which btnAdd relies on when it lifts the span to the timeout.
        /// </summary>
        static int[] spanArr = { 100, 200, 300, 500, 1000, 1500, 3000, 10000, 30000, 60000, 300000, 600000, -1 };

        /// <summary>
        /// Assembly name and version, filled by LoadVer and shown on the About tab.
        /// </summary>
        public string assemName = string.Empty;
        public string assemVer = string.Empty;
        /// <summary>
        /// True while no report StreamWriter is open. runMonitor clears it after opening a file,
        /// and every path that closes the writer sets it again, so the writer is closed only once.
        /// </summary>
        bool fileClosed = true;
        /// <summary>
        /// Modules reported by OnSearchEvent during a search. StartSearch clears it on some
        /// platform branches.
        /// </summary>
        ArrayList IOList = new ArrayList();
        /// <summary>
        /// Report file settings. SaveFileMode replaces this object on every Start, and runMonitor
        /// then adds the hour stamp and the open writer to it.
        /// </summary>
        FilePattern fPattern = new FilePattern();
        string reportPath = FileUtil.GetAppPath() +"log_report\\";
        /// <summary>
        /// Commands in list order. Entry i matches item i of lstCmd and row i of LV, and every
        /// handler indexes all three with the same number.
        /// </summary>
        private static List<LogPattern> loggerList;
        /// <summary>
        /// Modules shown in lstID, in the same order, so lstID.SelectedIndex indexes this list
        /// directly. LoadClientIO replaces it with a new list each time.
        /// </summary>
        private static List<CIO> portIOList;
        /// <summary>
        /// True between StartSearch and StopSearch. Both search event handlers ignore events while
        /// it is false.
        /// </summary>
        bool searchFlag;
        /// <summary>
        /// COM number parsed from cboClientPort when the Search button is clicked, and reused to
        /// stop the same search.
        /// </summary>
        short port;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tbDataLogger;
        private System.Windows.Forms.TabPage tbEditPage;
        private System.Windows.Forms.TabPage tbLogger;
        private System.Windows.Forms.CheckBox ckLogToFile;
        private System.Windows.Forms.CheckBox ckErrorOnly;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.ListBox lstCmd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.OpenFileDialog opDlg;
        private System.Windows.Forms.SaveFileDialog svDlg;
        private System.Windows.Forms.Label lbCmpMode;
        private System.Windows.Forms.ComboBox cboCmpMode;
        private System.Windows.Forms.Label lbCmp;
        private System.Windows.Forms.Label lbSendCmd;
        private System.Windows.Forms.Label lbTimeout;
        private System.Windows.Forms.Label lbSpan;
        private System.Windows.Forms.Label lbFormat;
        private System.Windows.Forms.Label lbChecksum;
        private System.Windows.Forms.Label lbBaudrate;
        private System.Windows.Forms.Label lbProtocol;
        private System.Windows.Forms.Label lbComport;
        private System.Windows.Forms.TextBox txtCmpResponse;
        private System.Windows.Forms.TextBox txtSendCmd;
        private System.Windows.Forms.ComboBox cboChecksum;
        private System.Windows.Forms.ComboBox cboFormat;
        private System.Windows.Forms.ComboBox cboBaudrate;
        private System.Windows.Forms.ComboBox cboProtocol;
        private System.Windows.Forms.ComboBox cboComport;
        private System.Windows.Forms.ComboBox cboClientPort;
        private System.Windows.Forms.Label lbSelectCom;
        private System.Windows.Forms.ListBox lstID;
        private System.Windows.Forms.Label lbAA;
        private System.Windows.Forms.TabPage tbAbout;
        private System.Windows.Forms.ListBox lstAbout;
        private System.Windows.Forms.CheckBox ckPause;
        private System.Windows.Forms.StatusBar sbar;
        private System.Windows.Forms.Button btnModify;
        private System.Windows.Forms.ComboBox cboSlotList;
        private System.Windows.Forms.ComboBox cboTimeout;
        private System.Windows.Forms.ComboBox cboSpan;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private System.Windows.Forms.Label lbFileInterval;
        private System.Windows.Forms.ComboBox cboFileInterval;
        private System.Windows.Forms.CheckBox ckFileName;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Label lbFileMode;
        private System.Windows.Forms.ComboBox cboFileMode;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.ComboBox cboCmdSelector;
        private System.Windows.Forms.Label lbCmdRef;
        private System.Windows.Forms.Button btnView;
        private System.Windows.Forms.ComboBox cboReportList;
        private System.Windows.Forms.ListView LV;
        private System.Windows.Forms.ColumnHeader clmCOM;
        private System.Windows.Forms.ColumnHeader clmCmd;
        private System.Windows.Forms.ColumnHeader clmRec;
        private System.Windows.Forms.ColumnHeader clmCmpStr;
        private System.Windows.Forms.ColumnHeader clmSpan;
        private System.Windows.Forms.ColumnHeader clmResult;
        private System.Windows.Forms.ColumnHeader clmSendCnt;
        private System.Windows.Forms.ColumnHeader clmErrorCnt;
        private System.Windows.Forms.ColumnHeader clmTimeout;
        private System.Windows.Forms.Button button1;

        /// <summary>
        /// Creates new static lists, so a newly built form starts with no commands. The EventCenter
        /// subscriptions are made before InitializeComponent, and the handlers do nothing visible
        /// until activated or searchFlag is set. The Closing handler removes them again.
        /// </summary>
        public frm_Logger()
        {
            loggerList = new List<LogPattern>();
            portIOList = new List<CIO>();
            // Subscribing
            EventCenter.doConfigEvent += new EventCenter.ConfigEventHandler(OnConfigEvent);
            EventCenter.ExceptionEvent += new EventCenter.ExceptionHandler(OnExceptionMessage);
            EventCenter.SearchingEvent += new EventCenter.SearchingProgressHandler(OnSearchChangeEvent);
            EventCenter.FindIOEvent += new EventCenter.IOFoundEventHandler(OnSearchEvent);

            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three tabs: command editor, logger and About. The order of the combo items is
        /// part of the data format. cboBaudrate runs from fastest to slowest to match 10 - index,
        /// cboTimeout and cboSpan follow timeoutArr and spanArr, cboFormat follows the parity and
        /// stop-bit branches, cboProtocol indices 0 and 1 are stored as the protocol value itself,
        /// and cboCmpMode's index is stored directly as the compare mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tbDataLogger = new System.Windows.Forms.TabControl();
            this.tbEditPage = new System.Windows.Forms.TabPage();
            this.cboCmdSelector = new System.Windows.Forms.ComboBox();
            this.lbCmdRef = new System.Windows.Forms.Label();
            this.btnSearch = new System.Windows.Forms.Button();
            this.cboSpan = new System.Windows.Forms.ComboBox();
            this.cboTimeout = new System.Windows.Forms.ComboBox();
            this.cboSlotList = new System.Windows.Forms.ComboBox();
            this.btnModify = new System.Windows.Forms.Button();
            this.lbAA = new System.Windows.Forms.Label();
            this.lbCmpMode = new System.Windows.Forms.Label();
            this.cboCmpMode = new System.Windows.Forms.ComboBox();
            this.lbCmp = new System.Windows.Forms.Label();
            this.lbSendCmd = new System.Windows.Forms.Label();
            this.lbTimeout = new System.Windows.Forms.Label();
            this.lbSpan = new System.Windows.Forms.Label();
            this.lbFormat = new System.Windows.Forms.Label();
            this.lbChecksum = new System.Windows.Forms.Label();
            this.lbBaudrate = new System.Windows.Forms.Label();
            this.lbProtocol = new System.Windows.Forms.Label();
            this.lbComport = new System.Windows.Forms.Label();
            this.txtCmpResponse = new System.Windows.Forms.TextBox();
            this.txtSendCmd = new System.Windows.Forms.TextBox();
            this.cboChecksum = new System.Windows.Forms.ComboBox();
            this.cboFormat = new System.Windows.Forms.ComboBox();
            this.cboBaudrate = new System.Windows.Forms.ComboBox();
            this.cboProtocol = new System.Windows.Forms.ComboBox();
            this.cboComport = new System.Windows.Forms.ComboBox();
            this.cboClientPort = new System.Windows.Forms.ComboBox();
            this.lbSelectCom = new System.Windows.Forms.Label();
            this.lstID = new System.Windows.Forms.ListBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnLoad = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lstCmd = new System.Windows.Forms.ListBox();
            this.tbLogger = new System.Windows.Forms.TabPage();
            this.button1 = new System.Windows.Forms.Button();
            this.LV = new System.Windows.Forms.ListView();
            this.clmCOM = new System.Windows.Forms.ColumnHeader();
            this.clmCmd = new System.Windows.Forms.ColumnHeader();
            this.clmRec = new System.Windows.Forms.ColumnHeader();
            this.clmCmpStr = new System.Windows.Forms.ColumnHeader();
            this.clmSpan = new System.Windows.Forms.ColumnHeader();
            this.clmResult = new System.Windows.Forms.ColumnHeader();
            this.clmSendCnt = new System.Windows.Forms.ColumnHeader();
            this.clmErrorCnt = new System.Windows.Forms.ColumnHeader();
            this.clmTimeout = new System.Windows.Forms.ColumnHeader();
            this.btnView = new System.Windows.Forms.Button();
            this.cboReportList = new System.Windows.Forms.ComboBox();
            this.lbFileInterval = new System.Windows.Forms.Label();
            this.cboFileInterval = new System.Windows.Forms.ComboBox();
            this.ckFileName = new System.Windows.Forms.CheckBox();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.lbFileMode = new System.Windows.Forms.Label();
            this.cboFileMode = new System.Windows.Forms.ComboBox();
            this.ckPause = new System.Windows.Forms.CheckBox();
            this.ckLogToFile = new System.Windows.Forms.CheckBox();
            this.ckErrorOnly = new System.Windows.Forms.CheckBox();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.tbAbout = new System.Windows.Forms.TabPage();
            this.lstAbout = new System.Windows.Forms.ListBox();
            this.opDlg = new System.Windows.Forms.OpenFileDialog();
            this.svDlg = new System.Windows.Forms.SaveFileDialog();
            this.sbar = new System.Windows.Forms.StatusBar();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this.tbDataLogger.SuspendLayout();
            this.tbEditPage.SuspendLayout();
            this.tbLogger.SuspendLayout();
            this.tbAbout.SuspendLayout();
            this.SuspendLayout();

            this.tbDataLogger.Controls.Add(this.tbEditPage);
            this.tbDataLogger.Controls.Add(this.tbLogger);
            this.tbDataLogger.Controls.Add(this.tbAbout);
            this.tbDataLogger.Location = new System.Drawing.Point(3, 1);
            this.tbDataLogger.Name = "tbDataLogger";
            this.tbDataLogger.SelectedIndex = 0;
            this.tbDataLogger.Size = new System.Drawing.Size(662, 400);
            this.tbDataLogger.TabIndex = 0;

            this.tbEditPage.Controls.Add(this.cboCmdSelector);
            this.tbEditPage.Controls.Add(this.lbCmdRef);
            this.tbEditPage.Controls.Add(this.btnSearch);
            this.tbEditPage.Controls.Add(this.cboSpan);
            this.tbEditPage.Controls.Add(this.cboTimeout);
            this.tbEditPage.Controls.Add(this.cboSlotList);
            this.tbEditPage.Controls.Add(this.btnModify);
            this.tbEditPage.Controls.Add(this.lbAA);
            this.tbEditPage.Controls.Add(this.lbCmpMode);
            this.tbEditPage.Controls.Add(this.cboCmpMode);
            this.tbEditPage.Controls.Add(this.lbCmp);
            this.tbEditPage.Controls.Add(this.lbSendCmd);
            this.tbEditPage.Controls.Add(this.lbTimeout);
            this.tbEditPage.Controls.Add(this.lbSpan);
            this.tbEditPage.Controls.Add(this.lbFormat);
            this.tbEditPage.Controls.Add(this.lbChecksum);
            this.tbEditPage.Controls.Add(this.lbBaudrate);
            this.tbEditPage.Controls.Add(this.lbProtocol);
            this.tbEditPage.Controls.Add(this.lbComport);
            this.tbEditPage.Controls.Add(this.txtCmpResponse);
            this.tbEditPage.Controls.Add(this.txtSendCmd);
            this.tbEditPage.Controls.Add(this.cboChecksum);
            this.tbEditPage.Controls.Add(this.cboFormat);
            this.tbEditPage.Controls.Add(this.cboBaudrate);
            this.tbEditPage.Controls.Add(this.cboProtocol);
            this.tbEditPage.Controls.Add(this.cboComport);
            this.tbEditPage.Controls.Add(this.cboClientPort);
            this.tbEditPage.Controls.Add(this.lbSelectCom);
            this.tbEditPage.Controls.Add(this.lstID);
            this.tbEditPage.Controls.Add(this.btnSave);
            this.tbEditPage.Controls.Add(this.btnLoad);
            this.tbEditPage.Controls.Add(this.btnRemove);
            this.tbEditPage.Controls.Add(this.btnAdd);
            this.tbEditPage.Controls.Add(this.lstCmd);
            this.tbEditPage.Location = new System.Drawing.Point(4, 25);
            this.tbEditPage.Name = "tbEditPage";
            this.tbEditPage.Size = new System.Drawing.Size(654, 371);
            this.tbEditPage.Text = "Edit Command";
            this.tbEditPage.GotFocus += new System.EventHandler(this.tbEditPage_GotFocus);

            this.cboCmdSelector.Font = new System.Drawing.Font("PMingLiU", 11.25F, System.Drawing.FontStyle.Regular);
            this.cboCmdSelector.Items.Add("Get Module Name");
            this.cboCmdSelector.Location = new System.Drawing.Point(253, 212);
            this.cboCmdSelector.Name = "cboCmdSelector";
            this.cboCmdSelector.Size = new System.Drawing.Size(228, 24);
            this.cboCmdSelector.TabIndex = 186;
            this.cboCmdSelector.SelectedIndexChanged += new System.EventHandler(this.cboCmdSelector_SelectedIndexChanged_1);

            this.lbCmdRef.Location = new System.Drawing.Point(119, 212);
            this.lbCmdRef.Name = "lbCmdRef";
            this.lbCmdRef.Size = new System.Drawing.Size(131, 23);
            this.lbCmdRef.Text = "Command Reference";

            this.btnSearch.Location = new System.Drawing.Point(9, 48);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(96, 24);
            this.btnSearch.TabIndex = 172;
            this.btnSearch.Text = "Start Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);

            this.cboSpan.Items.Add("100(ms)");
            this.cboSpan.Items.Add("200(ms)");
            this.cboSpan.Items.Add("300(ms)");
            this.cboSpan.Items.Add("500(ms)");
            this.cboSpan.Items.Add("1000(ms)");
            this.cboSpan.Items.Add("1500(ms)");
            this.cboSpan.Items.Add("3000(ms)");
            this.cboSpan.Items.Add("10000(ms)");
            this.cboSpan.Items.Add("30000(ms)");
            this.cboSpan.Items.Add("60000(ms)");
            this.cboSpan.Items.Add("300000(ms)");
            this.cboSpan.Items.Add("600000(ms)");
            this.cboSpan.Items.Add("-1 (Send only one time)");
            this.cboSpan.Location = new System.Drawing.Point(254, 185);
            this.cboSpan.Name = "cboSpan";
            this.cboSpan.Size = new System.Drawing.Size(109, 23);
            this.cboSpan.TabIndex = 157;

            this.cboTimeout.Items.Add("100(ms)");
            this.cboTimeout.Items.Add("200(ms)");
            this.cboTimeout.Items.Add("300(ms)");
            this.cboTimeout.Items.Add("500(ms)");
            this.cboTimeout.Items.Add("1000(ms)");
            this.cboTimeout.Items.Add("1500(ms)");
            this.cboTimeout.Items.Add("3000(ms)");
            this.cboTimeout.Items.Add("6000(ms)");
            this.cboTimeout.Location = new System.Drawing.Point(254, 160);
            this.cboTimeout.Name = "cboTimeout";
            this.cboTimeout.Size = new System.Drawing.Size(109, 23);
            this.cboTimeout.TabIndex = 156;

            this.cboSlotList.Items.Add("Disable");
            this.cboSlotList.Items.Add("Enable");
            this.cboSlotList.Location = new System.Drawing.Point(254, 134);
            this.cboSlotList.Name = "cboSlotList";
            this.cboSlotList.Size = new System.Drawing.Size(109, 23);
            this.cboSlotList.TabIndex = 155;

            this.btnModify.Enabled = false;
            this.btnModify.Location = new System.Drawing.Point(387, 122);
            this.btnModify.Name = "btnModify";
            this.btnModify.Size = new System.Drawing.Size(79, 34);
            this.btnModify.TabIndex = 154;
            this.btnModify.Text = "Modify";
            this.btnModify.Click += new System.EventHandler(this.btnModify_Click);

            this.lbAA.Location = new System.Drawing.Point(119, 134);
            this.lbAA.Name = "lbAA";
            this.lbAA.Size = new System.Drawing.Size(90, 23);
            this.lbAA.Text = "Slot Index";

            this.lbCmpMode.Location = new System.Drawing.Point(119, 295);
            this.lbCmpMode.Name = "lbCmpMode";
            this.lbCmpMode.Size = new System.Drawing.Size(117, 20);
            this.lbCmpMode.Text = "Compare Mode";

            this.cboCmpMode.Items.Add("Full Match");
            this.cboCmpMode.Items.Add("Data Length (Without CR)");
            this.cboCmpMode.Items.Add("Partial Match");
            this.cboCmpMode.Items.Add("None");
            this.cboCmpMode.Location = new System.Drawing.Point(254, 292);
            this.cboCmpMode.Name = "cboCmpMode";
            this.cboCmpMode.Size = new System.Drawing.Size(227, 23);
            this.cboCmpMode.TabIndex = 126;
            this.cboCmpMode.SelectedIndexChanged += new System.EventHandler(this.cboCmpMode_SelectedIndexChanged);

            this.lbCmp.Location = new System.Drawing.Point(119, 267);
            this.lbCmp.Name = "lbCmp";
            this.lbCmp.Size = new System.Drawing.Size(131, 23);
            this.lbCmp.Text = "Compared Response";

            this.lbSendCmd.Location = new System.Drawing.Point(119, 242);
            this.lbSendCmd.Name = "lbSendCmd";
            this.lbSendCmd.Size = new System.Drawing.Size(107, 23);
            this.lbSendCmd.Text = "Send Command";

            this.lbTimeout.Location = new System.Drawing.Point(119, 159);
            this.lbTimeout.Name = "lbTimeout";
            this.lbTimeout.Size = new System.Drawing.Size(90, 23);
            this.lbTimeout.Text = "Timeout (ms)";

            this.lbSpan.Location = new System.Drawing.Point(119, 185);
            this.lbSpan.Name = "lbSpan";
            this.lbSpan.Size = new System.Drawing.Size(129, 23);
            this.lbSpan.Text = "Delay for Next (ms)";

            this.lbFormat.Location = new System.Drawing.Point(119, 82);
            this.lbFormat.Name = "lbFormat";
            this.lbFormat.Size = new System.Drawing.Size(90, 23);
            this.lbFormat.Text = "Data Format";

            this.lbChecksum.Location = new System.Drawing.Point(119, 108);
            this.lbChecksum.Name = "lbChecksum";
            this.lbChecksum.Size = new System.Drawing.Size(90, 23);
            this.lbChecksum.Text = "Checksum";

            this.lbBaudrate.Location = new System.Drawing.Point(119, 56);
            this.lbBaudrate.Name = "lbBaudrate";
            this.lbBaudrate.Size = new System.Drawing.Size(90, 23);
            this.lbBaudrate.Text = "Baud Rate";

            this.lbProtocol.Location = new System.Drawing.Point(119, 30);
            this.lbProtocol.Name = "lbProtocol";
            this.lbProtocol.Size = new System.Drawing.Size(90, 23);
            this.lbProtocol.Text = "Protocol";

            this.lbComport.Location = new System.Drawing.Point(119, 5);
            this.lbComport.Name = "lbComport";
            this.lbComport.Size = new System.Drawing.Size(90, 23);
            this.lbComport.Text = "COM Port";

            this.txtCmpResponse.Location = new System.Drawing.Point(254, 266);
            this.txtCmpResponse.Name = "txtCmpResponse";
            this.txtCmpResponse.Size = new System.Drawing.Size(228, 23);
            this.txtCmpResponse.TabIndex = 120;
            this.txtCmpResponse.Text = "!017060";
            this.txtCmpResponse.GotFocus += new System.EventHandler(this.ShowKeyBoard);

            this.txtSendCmd.Location = new System.Drawing.Point(254, 240);
            this.txtSendCmd.Name = "txtSendCmd";
            this.txtSendCmd.Size = new System.Drawing.Size(228, 23);
            this.txtSendCmd.TabIndex = 119;
            this.txtSendCmd.Text = "$01M";
            this.txtSendCmd.GotFocus += new System.EventHandler(this.ShowKeyBoard);

            this.cboChecksum.Items.Add("Disable");
            this.cboChecksum.Items.Add("Enable");
            this.cboChecksum.Location = new System.Drawing.Point(254, 108);
            this.cboChecksum.Name = "cboChecksum";
            this.cboChecksum.Size = new System.Drawing.Size(109, 23);
            this.cboChecksum.TabIndex = 117;

            this.cboFormat.Items.Add("N,8,1");
            this.cboFormat.Items.Add("N,8,2");
            this.cboFormat.Items.Add("E,8,1");
            this.cboFormat.Items.Add("O,8,1");
            this.cboFormat.Location = new System.Drawing.Point(254, 82);
            this.cboFormat.Name = "cboFormat";
            this.cboFormat.Size = new System.Drawing.Size(109, 23);
            this.cboFormat.TabIndex = 116;

            this.cboBaudrate.Items.Add("115200");
            this.cboBaudrate.Items.Add("57600");
            this.cboBaudrate.Items.Add("38400");
            this.cboBaudrate.Items.Add("19200");
            this.cboBaudrate.Items.Add("9600");
            this.cboBaudrate.Items.Add("4800");
            this.cboBaudrate.Items.Add("2400");
            this.cboBaudrate.Items.Add("1200");
            this.cboBaudrate.Location = new System.Drawing.Point(254, 56);
            this.cboBaudrate.Name = "cboBaudrate";
            this.cboBaudrate.Size = new System.Drawing.Size(109, 23);
            this.cboBaudrate.TabIndex = 115;

            this.cboProtocol.Items.Add("DCON");
            this.cboProtocol.Items.Add("RTU");
            this.cboProtocol.Items.Add("ASCII");
            this.cboProtocol.Location = new System.Drawing.Point(254, 30);
            this.cboProtocol.Name = "cboProtocol";
            this.cboProtocol.Size = new System.Drawing.Size(109, 23);
            this.cboProtocol.TabIndex = 114;

            this.cboComport.Location = new System.Drawing.Point(254, 5);
            this.cboComport.Name = "cboComport";
            this.cboComport.Size = new System.Drawing.Size(109, 23);
            this.cboComport.TabIndex = 113;
            this.cboComport.SelectedIndexChanged += new System.EventHandler(this.cboComport_SelectedIndexChanged);

            this.cboClientPort.Location = new System.Drawing.Point(6, 20);
            this.cboClientPort.Name = "cboClientPort";
            this.cboClientPort.Size = new System.Drawing.Size(99, 23);
            this.cboClientPort.TabIndex = 99;
            this.cboClientPort.SelectedIndexChanged += new System.EventHandler(this.cboClientPort_SelectedIndexChanged);

            this.lbSelectCom.Location = new System.Drawing.Point(6, 2);
            this.lbSelectCom.Name = "lbSelectCom";
            this.lbSelectCom.Size = new System.Drawing.Size(99, 20);
            this.lbSelectCom.Text = "COM Port";

            this.lstID.Location = new System.Drawing.Point(6, 78);
            this.lstID.Name = "lstID";
            this.lstID.Size = new System.Drawing.Size(99, 290);
            this.lstID.TabIndex = 98;
            this.lstID.SelectedIndexChanged += new System.EventHandler(this.lstID_SelectedIndexChanged);

            this.btnSave.Location = new System.Drawing.Point(387, 159);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(79, 34);
            this.btnSave.TabIndex = 57;
            this.btnSave.Text = "Save ";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);

            this.btnLoad.Location = new System.Drawing.Point(387, 5);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(79, 34);
            this.btnLoad.TabIndex = 56;
            this.btnLoad.Text = "Load ";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);

            this.btnRemove.Location = new System.Drawing.Point(387, 42);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(79, 34);
            this.btnRemove.TabIndex = 23;
            this.btnRemove.Text = "Remove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);

            this.btnAdd.Location = new System.Drawing.Point(387, 82);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(79, 34);
            this.btnAdd.TabIndex = 22;
            this.btnAdd.Text = "Add >>";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);

            this.lstCmd.Location = new System.Drawing.Point(501, 0);
            this.lstCmd.Name = "lstCmd";
            this.lstCmd.Size = new System.Drawing.Size(138, 370);
            this.lstCmd.TabIndex = 14;
            this.lstCmd.SelectedIndexChanged += new System.EventHandler(this.lstCmd_SelectedIndexChanged);

            this.tbLogger.Controls.Add(this.button1);
            this.tbLogger.Controls.Add(this.LV);
            this.tbLogger.Controls.Add(this.btnView);
            this.tbLogger.Controls.Add(this.cboReportList);
            this.tbLogger.Controls.Add(this.lbFileInterval);
            this.tbLogger.Controls.Add(this.cboFileInterval);
            this.tbLogger.Controls.Add(this.ckFileName);
            this.tbLogger.Controls.Add(this.txtFileName);
            this.tbLogger.Controls.Add(this.lbFileMode);
            this.tbLogger.Controls.Add(this.cboFileMode);
            this.tbLogger.Controls.Add(this.ckPause);
            this.tbLogger.Controls.Add(this.ckLogToFile);
            this.tbLogger.Controls.Add(this.ckErrorOnly);
            this.tbLogger.Controls.Add(this.btnStop);
            this.tbLogger.Controls.Add(this.btnStart);
            this.tbLogger.Location = new System.Drawing.Point(4, 25);
            this.tbLogger.Name = "tbLogger";
            this.tbLogger.Size = new System.Drawing.Size(654, 371);
            this.tbLogger.Text = "Data Logger";

            this.button1.Location = new System.Drawing.Point(572, 334);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(79, 34);
            this.button1.TabIndex = 177;
            this.button1.Text = "Save ";

            this.LV.Columns.Add(this.clmCOM);
            this.LV.Columns.Add(this.clmCmd);
            this.LV.Columns.Add(this.clmRec);
            this.LV.Columns.Add(this.clmCmpStr);
            this.LV.Columns.Add(this.clmSpan);
            this.LV.Columns.Add(this.clmResult);
            this.LV.Columns.Add(this.clmSendCnt);
            this.LV.Columns.Add(this.clmErrorCnt);
            this.LV.Columns.Add(this.clmTimeout);
            this.LV.Location = new System.Drawing.Point(3, 39);
            this.LV.Name = "LV";
            this.LV.Size = new System.Drawing.Size(648, 283);
            this.LV.TabIndex = 174;
            this.LV.View = System.Windows.Forms.View.Details;

            this.clmCOM.Text = "COM";
            this.clmCOM.Width = 40;
            this.clmCmd.Text = "Command";
            this.clmCmd.Width = 70;
            this.clmRec.Text = "Response Data";
            this.clmRec.Width = 110;
            this.clmCmpStr.Text = "Compared Data";
            this.clmCmpStr.Width = 100;
            this.clmSpan.Text = "Response(ms)";
            this.clmSpan.Width = 90;
            this.clmResult.Text = "Result";
            this.clmResult.Width = 50;
            this.clmSendCnt.Text = "Sent ";
            this.clmSendCnt.Width = 60;
            this.clmErrorCnt.Text = "Error ";
            this.clmErrorCnt.Width = 60;
            this.clmTimeout.Text = "Timeout ";
            this.clmTimeout.Width = 60;

            this.btnView.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular);
            this.btnView.Location = new System.Drawing.Point(595, 7);
            this.btnView.Name = "btnView";
            this.btnView.Size = new System.Drawing.Size(41, 26);
            this.btnView.TabIndex = 171;
            this.btnView.Text = "View";
            this.btnView.Click += new System.EventHandler(this.btnView_Click);

            this.cboReportList.Location = new System.Drawing.Point(419, 10);
            this.cboReportList.Name = "cboReportList";
            this.cboReportList.Size = new System.Drawing.Size(170, 23);
            this.cboReportList.TabIndex = 170;

            this.lbFileInterval.Location = new System.Drawing.Point(257, 351);
            this.lbFileInterval.Name = "lbFileInterval";
            this.lbFileInterval.Size = new System.Drawing.Size(183, 20);
            this.lbFileInterval.Text = "Interval to Change File Name";

            this.cboFileInterval.Items.Add("1 Hr");
            this.cboFileInterval.Items.Add("6 Hr");
            this.cboFileInterval.Items.Add("12 Hr");
            this.cboFileInterval.Items.Add("24 Hr");
            this.cboFileInterval.Items.Add("48 Hr");
            this.cboFileInterval.Items.Add("72 Hr");
            this.cboFileInterval.Items.Add("Endless");
            this.cboFileInterval.Location = new System.Drawing.Point(442, 346);
            this.cboFileInterval.Name = "cboFileInterval";
            this.cboFileInterval.Size = new System.Drawing.Size(109, 23);
            this.cboFileInterval.TabIndex = 131;

            this.ckFileName.Checked = true;
            this.ckFileName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckFileName.Location = new System.Drawing.Point(3, 325);
            this.ckFileName.Name = "ckFileName";
            this.ckFileName.Size = new System.Drawing.Size(139, 17);
            this.ckFileName.TabIndex = 130;
            this.ckFileName.Text = "Use Default Name";
            this.ckFileName.CheckStateChanged += new System.EventHandler(this.ckFileName_CheckStateChanged);

            this.txtFileName.Location = new System.Drawing.Point(3, 347);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(228, 23);
            this.txtFileName.TabIndex = 129;
            this.txtFileName.Text = " Default(Logger_mm_dd_hh.csv style)";

            this.lbFileMode.Location = new System.Drawing.Point(257, 325);
            this.lbFileMode.Name = "lbFileMode";
            this.lbFileMode.Size = new System.Drawing.Size(117, 20);
            this.lbFileMode.Text = "Saved File Mode";

            this.cboFileMode.Items.Add("Overwrite");
            this.cboFileMode.Items.Add("Append");
            this.cboFileMode.Location = new System.Drawing.Point(442, 322);
            this.cboFileMode.Name = "cboFileMode";
            this.cboFileMode.Size = new System.Drawing.Size(109, 23);
            this.cboFileMode.TabIndex = 128;

            this.ckPause.Location = new System.Drawing.Point(123, 10);
            this.ckPause.Name = "ckPause";
            this.ckPause.Size = new System.Drawing.Size(69, 23);
            this.ckPause.TabIndex = 21;
            this.ckPause.Text = "Pause";

            this.ckLogToFile.Checked = true;
            this.ckLogToFile.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckLogToFile.Location = new System.Drawing.Point(198, 10);
            this.ckLogToFile.Name = "ckLogToFile";
            this.ckLogToFile.Size = new System.Drawing.Size(100, 23);
            this.ckLogToFile.TabIndex = 20;
            this.ckLogToFile.Text = "Log To File";

            this.ckErrorOnly.Location = new System.Drawing.Point(301, 10);
            this.ckErrorOnly.Name = "ckErrorOnly";
            this.ckErrorOnly.Size = new System.Drawing.Size(121, 23);
            this.ckErrorOnly.TabIndex = 19;
            this.ckErrorOnly.Text = "Log Error Only";

            this.btnStop.Location = new System.Drawing.Point(65, 7);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(52, 26);
            this.btnStop.TabIndex = 17;
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);

            this.btnStart.Location = new System.Drawing.Point(3, 7);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(56, 26);
            this.btnStart.TabIndex = 16;
            this.btnStart.Text = "Start";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);

            this.tbAbout.Controls.Add(this.lstAbout);
            this.tbAbout.Location = new System.Drawing.Point(4, 25);
            this.tbAbout.Name = "tbAbout";
            this.tbAbout.Size = new System.Drawing.Size(654, 371);
            this.tbAbout.Text = "About";

            this.lstAbout.Location = new System.Drawing.Point(3, 3);
            this.lstAbout.Name = "lstAbout";
            this.lstAbout.Size = new System.Drawing.Size(636, 370);
            this.lstAbout.TabIndex = 1;

            this.opDlg.FileName = "Cmd_Config";
            this.opDlg.Filter = "*.txt | *.csv";

            this.svDlg.FileName = "Cmd_Config";
            this.svDlg.Filter = "*.txt | *.csv";

            this.sbar.Location = new System.Drawing.Point(0, 402);
            this.sbar.Name = "sbar";
            this.sbar.Size = new System.Drawing.Size(668, 24);

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(668, 426);
            this.Controls.Add(this.sbar);
            this.Controls.Add(this.tbDataLogger);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frm_Logger";
            this.Text = "Tool for Command Data Logger";
            this.Load += new System.EventHandler(this.frm_Logger_Load);
            this.Activated += new System.EventHandler(this.frm_Logger_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frm_Logger_Closing);
            this.tbDataLogger.ResumeLayout(false);
            this.tbEditPage.ResumeLayout(false);
            this.tbLogger.ResumeLayout(false);
            this.tbAbout.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shows a raised exception only after the form has loaded. The source string is passed as
        /// the message text and msg as the caption.
        /// </summary>
        private void OnExceptionMessage(string exceptionSource, string msg)
        {
            if (activated)
            {
                MessageBox.Show(exceptionSource, msg);
            }
        }
        /// <summary>
        /// Handles configuration events once the form is active. Only the three listed grades show
        /// a message, and the others are accepted and ignored. Application.DoEvents lets the box
        /// and any pending paint complete before returning to the raiser.
        /// </summary>
        private void OnConfigEvent(int grade, string title, string message)
        {
            if (activated)
            {
                switch (grade)
                {
                    // A lost configuration ends the run: clearing runFlag stops runMonitor's loop,
                    // and Close fires frm_Logger_Closing, which closes the report file and the
                    // ports.
                    case (int)EventCenter.ConfigGrade.ConfigLost:
                        MessageBox.Show(Var.communicationConfigInfo, message);
                        runFlag = false;
                        this.Close();
                        break;
                    case (int)EventCenter.ConfigGrade.ConfigLostWarn:
                        MessageBox.Show(Var.communicationConfigError, message);
                        break;
                    case (int)EventCenter.ConfigGrade.NeedModifyLocateZipCode:
                        MessageBox.Show(Var.possibleInitConfigInfo, title);
                        break;
                    case (int)EventCenter.ConfigGrade.FileNotFount:
                        break;
                    case (int)EventCenter.ConfigGrade.DoneSuccessful:
                        break;
                    case (int)EventCenter.ConfigGrade.SmartDCONSetting:
                        break;
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Fills the port combos, loads the module list of the interface on the default search
        /// port, sets every combo to its default and finally sets activated. Selecting items here
        /// fires the SelectedIndexChanged handlers, so the slot list and the module list are built
        /// as a side effect.
        /// </summary>
        private void frm_Logger_Load(object sender, EventArgs e)
        {
            // Clears lists that may hold commands or modules from an earlier use of the static
            // fields. Any exception from clearing is swallowed.
            try
            {
                if (loggerList != null)
                    loggerList.Clear();
                if (portIOList != null)
                    portIOList.Clear();
            }
            catch (Exception ex)
            { }

            // Port number saved by the last search, used to preselect the matching interface and
            // COM port.
            short defaultPort = Utility.sOption.portNumber;
            short portSel = 0;  
            // cboClientPort holds every serial port name the system reports, for example "COM1".
            foreach (string portName in System.IO.Ports.SerialPort.GetPortNames())
            {
                this.cboClientPort.Items.Add(portName);                
            }

            // portSel first holds the index of the interface on the default port. It is then
            // reused as the cboComport index of the port shown in cboClientPort.
            if(IOAPI.InterfaceContainer.Count > 0)
            {                
                int idx = 0;                
                // For each interface on the default port, the matching "COMn" entry is selected in
                // cboClientPort. That fires cboClientPort_SelectedIndexChanged, which also loads
                // that interface's module list. clientIndex restarts at 0 for each interface
                // because it counts combo items, not interfaces.
                foreach (ClientInterface clientData in IOAPI.InterfaceContainer)
                {
                    short clientIndex = 0;
                    if (defaultPort == clientData.portIndex)
                    {
                        foreach (string portName in this.cboClientPort.Items)
                        {
                            if(portName == "COM"+defaultPort.ToString())
                            {
                                this.cboClientPort.SelectedIndex = clientIndex;
                                break;
                            }
                            clientIndex++;
                        }
                        portSel = (short)idx;
                    }
                    idx++;
                }
                // With no interface on the default port, portSel is still 0 and the first
                // interface's modules are loaded.
                LoadClientIOList(portSel);
            }
            // cboComport gets the same port names. portSel becomes the index of the name equal to
            // cboClientPort's text, and if no name matches it keeps the value set above.
            int comNo = 0;
            foreach (string portName in System.IO.Ports.SerialPort.GetPortNames())
            {                
                this.cboComport.Items.Add(portName);
                if (portName == this.cboClientPort.Text)
                {
                    portSel = (short)comNo;
                }
                comNo++;
            }
            // Selecting a port fires cboComport_SelectedIndexChanged, which sets backPlanePort and
            // either fills and enables the slot list or disables it.
            this.cboComport.SelectedIndex = portSel;            

            this.cboProtocol.SelectedIndex = 0;
            this.cboFormat.SelectedIndex = 0;
            this.cboBaudrate.SelectedIndex = 0;
            this.cboChecksum.SelectedIndex = 0;
            this.cboCmpMode.SelectedIndex = 0;
            this.cboFileMode.SelectedIndex = 0;
            // Index 1 selects 200 ms for both the timeout and the delay to the next command.
            this.cboTimeout.SelectedIndex = 1;
            this.cboSpan.SelectedIndex = 1;
            this.cboFileInterval.SelectedIndex = 0;
            // Setting Checked to a value it already has does not fire CheckStateChanged, so the
            // name box is disabled explicitly on the next line.
            this.ckFileName.Checked = true;
            this.txtFileName.Enabled = false;
            // From here on, EventCenter messages are shown to the user.
            activated = true;
            this.btnStop.Enabled = false;
            this.LoadVer();

            tbDataLogger.SelectedIndex = 0;
        }
        /// <summary>
        /// Writes the names and versions of this assembly and of IOAPI, Platform and Utility into
        /// the About list.
        /// </summary>
        private void LoadVer()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyName asmName = asm.GetName();
            this.assemName = asmName.Name;
            this.assemVer = asmName.Version.ToString();
            this.lstAbout.Items.Add(this.assemName + ".dll Version :" + this.assemVer);
            this.lstAbout.Items.Add("CommuIO.dll Version :" + IOAPI.GetVersion().ToString());
            this.lstAbout.Items.Add("Platform.dll Version :" + Platform.GetVersion().ToString());
            this.lstAbout.Items.Add("Utility.dll Version :" + Utility.GetVersion().ToString());
        }
        /// <summary>
        /// Rebuilds lstID and portIOList from one interface of IOAPI.InterfaceContainer, keeping
        /// both in the same order. Modules in a slot (slotLocate &gt;= 0) are kept unless their ID
        /// starts with "80" or "81", and off-slot modules are kept only if they use DCON. Entries
        /// read "S[slot],ID" or "AA[address],ID". The ID check takes its first two characters, so
        /// IDs of slot modules need at least two characters.
        /// </summary>
        private void LoadClientIO(int index)
        {            
            this.lstID.Items.Clear();
            portIOList = new List<CIO>();
            ClientInterface myClient = IOAPI.InterfaceContainer[index];
            foreach (CIO io in myClient)
            {
                if (io.slotLocate >= 0)
                {
                    if (io.module.ID.Substring(0, 2) != "80" && io.module.ID.Substring(0, 2) != "81")
                    {
                        portIOList.Add(io);
                        this.lstID.Items.Add("S[" + io.slotLocate.ToString() + "]," + io.module.ID);
                    }
                }
                else if (io.useProtocol == (short)ModuleConstant.CommProtocol.DCON)
                {
                    portIOList.Add(io);
                    this.lstID.Items.Add("AA[" + io.netAddress.ToString() + "]," + io.module.ID);
                }               
            }
        }
        /// <summary>
        /// Mode 0 is the running state: file settings and Start are locked and Stop is enabled. Any
        /// other value restores the idle state.
        /// </summary>
        private void ChangeEnableOption(int mode)
        {
            if (mode == 0)
            {                    
                this.ckFileName.Enabled = false;
                this.cboFileMode.Enabled = false;
                this.cboFileInterval.Enabled = false;
                this.txtFileName.Enabled = false;
                this.btnStart.Enabled = false;
                this.btnStop.Enabled = true;
            }
            else
            {
                this.ckFileName.Enabled = true;
                this.cboFileMode.Enabled = true;
                this.cboFileInterval.Enabled = true;
                this.txtFileName.Enabled = true;
                this.btnStart.Enabled = true;
                this.btnStop.Enabled = false;
            }
        }
        /// <summary>
        /// Copies the logger tab's file settings into a new fPattern and writes them as one CSV row
        /// to configFile + "_FileConfig.csv" in configPath. With the default name checked the base
        /// name is "Logger", so report files are called, for example, "Logger" + "3_14_9.csv". A
        /// sample row is "True,Logger,Overwrite,1,".
        /// </summary>
        private void SaveFileMode()
        {   
            string header = "UseDefaultName,FileName,SaveMode,SaveInterval(hr)";
            List<string> dataList = new List<string>();
            fPattern = new FilePattern();
            fPattern.saveMode = (short)this.cboFileMode.SelectedIndex;
            // Index 0 to 5 give 1, 6, 12, 24, 48 or 72 hours, and index 6 ("Endless") gives -1.
            // With no selection (-1) no case matches and saveInterval keeps the value of a new
            // FilePattern.
            switch (this.cboFileInterval.SelectedIndex)
            {
                case 0:
                    fPattern.saveInterval = 1;
                    break;
                case 1:
                    fPattern.saveInterval = 6;
                    break;
                case 2:
                    fPattern.saveInterval = 12;
                    break;
                case 3:
                    fPattern.saveInterval = 24;
                    break;
                case 4:
                    fPattern.saveInterval = 48;
                    break;
                case 5:
                    fPattern.saveInterval = 72;
                    break;
                case 6:
                    fPattern.saveInterval = -1;
                    break;
            }
            fPattern.ifDefaultName = this.ckFileName.Checked;
            if (this.ckFileName.Checked)
                fPattern.fileName = "Logger";
            else
                fPattern.fileName = this.txtFileName.Text;
            string item = string.Empty;
            item += fPattern.ifDefaultName.ToString() + ",";
            item += fPattern.fileName.ToString() + ",";
            if (fPattern.saveMode == 0)
                item += "Overwrite,";
            else
                item += "Append,";            
            item += fPattern.saveInterval.ToString() + ",";
            dataList.Add(item);
            Log reportLog = new Log(configPath, configFile+"_FileConfig.csv");
            reportLog.OpenOverwrite(header);
            reportLog.Overwrite(dataList);
        }        
        /// <summary>
        /// Builds a LogPattern from the edit page and appends it to loggerList and lstCmd. The port
        /// number is taken from the text after "COM", so "COM3" gives 3, and the baud code is 10 -
        /// index, so "9600" (index 4) gives code 6, and baud[6] is 9600.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            LogPattern logPtn;
            logPtn = new LogPattern();
            logPtn.io = new CIO();

            logPtn.io.usePort= Convert.ToInt16(this.cboComport.Text.Substring(3));
            logPtn.io.useBaudrate = (short)(10 - this.cboBaudrate.SelectedIndex);
            logPtn.io.useChecksum = (short)this.cboChecksum.SelectedIndex;
            // On the backplane port, the slot combo's index is turned into a slot number. Neptune
            // lists start at Slot0, so the index is the slot, while the other platforms start at
            // Slot1, so index 2 means slot 3. Other ports store slotLocate -1 and use the index as
            // the address, which equals the address because the address list runs from 0 to 255. A
            // disabled combo with nothing selected gives -1.
            if (logPtn.io.usePort == backPlanePort)
            {
                if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.Neptune ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.NeptunePro)
                {
                    logPtn.io.slotLocate = (short)this.cboSlotList.SelectedIndex;
                }
                else
                {
                    logPtn.io.slotLocate = (short)(this.cboSlotList.SelectedIndex + 1);
                }
                logPtn.io.netAddress = 0;
            }
            else
            {
                logPtn.io.slotLocate = -1;
                logPtn.io.netAddress = (short)this.cboSlotList.SelectedIndex;
            }

            // Index 2 ("ASCII") is mapped to the ModbusASCII constant. Indices 0 and 1 are stored
            // unchanged as the protocol value.
            if (this.cboProtocol.SelectedIndex > 1)
                logPtn.io.useProtocol = (short)ModuleConstant.CommProtocol.ModbusASCII;
            else
                logPtn.io.useProtocol = (short)this.cboProtocol.SelectedIndex;

            // The format index decides parity and stop bits: N,8,1 gives parity 0 and 1 stop bit,
            // N,8,2 gives parity 0 and 2 stop bits, E,8,1 gives parity 2 and O,8,1 gives parity 1.
            // The data bits are always 8. lstCmd_SelectedIndexChanged and SaveCmdConfig decode the
            // same numbers.
            if (this.cboFormat.SelectedIndex == 0)
            {
                logPtn.io.useDataBit = 8;
                logPtn.io.useParity = 0;
                logPtn.io.useStopBit = 1;
            }
            else if (this.cboFormat.SelectedIndex == 1)
            {
                logPtn.io.useDataBit = 8;
                logPtn.io.useParity = 0;
                logPtn.io.useStopBit = 2;

            }
            else if (this.cboFormat.SelectedIndex == 2)
            {
                logPtn.io.useDataBit = 8;
                logPtn.io.useParity = 2;
                logPtn.io.useStopBit = 1;
            }
            else if (this.cboFormat.SelectedIndex == 3)
            {
                logPtn.io.useDataBit = 8;
                logPtn.io.useParity = 1;
                logPtn.io.useStopBit = 1;
            }
            logPtn.io.useTimeout = (short)timeoutArr[this.cboTimeout.SelectedIndex];
            // The delay is never shorter than the timeout. For example, timeout index 4 (1000 ms)
            // with delay index 2 (300 ms) moves the delay combo to index 4 and stores spanArr[4] =
            // 1000. The "send once" entry, index 12, is above every timeout index, so it is kept.
            if (this.cboSpan.SelectedIndex <= this.cboTimeout.SelectedIndex)
            {
                this.cboSpan.SelectedIndex = this.cboTimeout.SelectedIndex;
                logPtn.nextCmdTicks = spanArr[this.cboTimeout.SelectedIndex];
            }
            else
            {
                logPtn.nextCmdTicks = spanArr[this.cboSpan.SelectedIndex];
            }
            // The command is named after its position, so the name and the "[n]" prefix in lstCmd
            // match the list index. runMonitor sends originalCmd, and cmd is the text shown.
            logPtn.cmdPtn = new CmdDebug("Cmd" + loggerList.Count.ToString());  
            logPtn.cmdPtn.cmd = this.txtSendCmd.Text;
            logPtn.cmdPtn.originalCmd = this.txtSendCmd.Text;
            logPtn.comparedStr = this.txtCmpResponse.Text;
            // The combo index is stored as the compare mode. cboCmpMode_SelectedIndexChanged
            // compares the same index with the CompareMode constants.
            logPtn.compareMode = (short)this.cboCmpMode.SelectedIndex;

            this.lstCmd.Items.Add("[" + loggerList.Count.ToString() + "]" + logPtn.cmdPtn.cmd + "==>" + logPtn.comparedStr);
            loggerList.Add(logPtn);
        }
        
        /// <summary>
        /// Removes the selected command and rebuilds lstCmd so that every "[i]" prefix and "Cmd"
        /// name again equals the command's new position. With nothing selected nothing changes.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            int idx = this.lstCmd.SelectedIndex;
            if(idx != -1)
            {
                loggerList.RemoveAt(idx);
                this.lstCmd.Items.Clear();
                for (int i = 0; i < loggerList.Count; i++)
                {
                    LogPattern logPtn = loggerList[i];
                    CmdDebug cmdPtn = logPtn.cmdPtn;
                    logPtn.cmdPtn = new CmdDebug("Cmd" + i.ToString());
                    logPtn.cmdPtn.cmd = cmdPtn.cmd;
                    this.lstCmd.Items.Add("[" + i.ToString() + "]" + logPtn.cmdPtn.cmd + "==>" + logPtn.comparedStr);
                }                
            }
        }

        /// <summary>
        /// Loads the selected command back into the editor, reversing the encodings used by
        /// btnAdd_Click, and enables Modify. Selecting a COM port here fires
        /// cboComport_SelectedIndexChanged before the address list is rebuilt further down.
        /// </summary>
        private void lstCmd_SelectedIndexChanged(object sender, EventArgs e)
        {
            int idx = this.lstCmd.SelectedIndex;
            if(idx != -1)
            {
                LogPattern logPtn = loggerList[idx];
                int portIndex = -1;
                foreach (string portName in this.cboComport.Items)
                {
                    portIndex++;
                    if ("COM" + logPtn.io.usePort.ToString() == portName)
                    {
                        this.cboComport.SelectedIndex = portIndex;
                    }
                }                
                // The loop above leaves the port combo unchanged if the port is missing, so the
                // user is told instead.
                if (this.cboComport.Items.IndexOf("COM" + logPtn.io.usePort.ToString()) == -1)
                {
                    MessageBox.Show("Can not find COM" + logPtn.io.usePort.ToString(), "Error");
                }
                
                if (logPtn.io.useProtocol == (short)ModuleConstant.CommProtocol.DCON)
                    this.cboProtocol.SelectedIndex = 0;
                else if (logPtn.io.useProtocol == (short)ModuleConstant.CommProtocol.ModbusRTU)
                    this.cboProtocol.SelectedIndex = 1;
                else if (logPtn.io.useProtocol == (short)ModuleConstant.CommProtocol.ModbusASCII)
                    this.cboProtocol.SelectedIndex = 2;
                else
                {
                    MessageBox.Show("Unknow Protocol " + logPtn.io.useProtocol.ToString(), "Error");
                }

                // Stop bits are checked before parity, the same order SaveCmdConfig uses. Two stop
                // bits show as N,8,2 and anything unmatched shows as N,8,1.
                if (logPtn.io.useStopBit == 2)
                    this.cboFormat.SelectedIndex = 1;
                else if (logPtn.io.useParity == 2)
                    this.cboFormat.SelectedIndex = 2;
                else if (logPtn.io.useParity == 1)
                    this.cboFormat.SelectedIndex = 3;
                else
                    this.cboFormat.SelectedIndex = 0; 
                this.cboChecksum.SelectedIndex = logPtn.io.useChecksum;
                // Reverses the baud encoding: code 10 selects index 0 ("115200").
                this.cboBaudrate.SelectedIndex = 10 - logPtn.io.useBaudrate;
                // Off-slot commands, and slot modules flagged ru87K, show the 0 to 255 address
                // list. Other slot modules show the slot list with their slot preselected. Both
                // lists are disabled so the target cannot be edited by accident.
                if (logPtn.io.slotLocate == -1)
                    this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Local, logPtn.io.netAddress, false);
                else if (logPtn.io.module.ru87K != false)
                    this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Local, logPtn.io.netAddress, false);
                else
                    this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Backplane, logPtn.io.slotLocate, false);

                bool found = false;
                // The loop keeps scanning after a match, so the last equal entry is selected. A
                // value in neither array falls back to index 0, which is 100 ms.
                for (int i = 0; i < timeoutArr.Length; i++)
                {
                    if (logPtn.io.useTimeout == timeoutArr[i])
                    {
                        found = true;
                        this.cboTimeout.SelectedIndex = i;                            
                    }
                }
                if(!found)
                    this.cboTimeout.SelectedIndex = 0;

                found = false;
                for (int i = 0; i < spanArr.Length; i++)
                {
                    if (logPtn.nextCmdTicks == spanArr[i])
                    {
                        found = true;
                        this.cboSpan.SelectedIndex = i;
                    }
                }
                if (!found)
                    this.cboSpan.SelectedIndex = 0;                

                this.txtSendCmd.Text = logPtn.cmdPtn.cmd;
                this.txtCmpResponse.Text = logPtn.comparedStr;
                // Modify stays disabled until a stored command is selected, because it writes back
                // into the entry at lstCmd's selected index.
                this.btnModify.Enabled = true;
            }
        }

        /// <summary>
        /// With the default name checked, the file mode is forced to Overwrite (index 0) and both
        /// the mode and the name box are locked. Unchecking it unlocks them for a custom name.
        /// </summary>
        private void ckFileName_CheckStateChanged(object sender, EventArgs e)
        {
            if (this.ckFileName.Checked)
            {
                this.cboFileMode.SelectedIndex = 0;
                this.cboFileMode.Enabled = false;
                this.txtFileName.Enabled = false;
            }
            else
            {
                this.cboFileMode.Enabled = true;
                this.txtFileName.Enabled = true;                
            }
        }
        /// <summary>
        /// Saves the file settings, opens the UART of every command, and starts the run only if
        /// none of the opens threw an IOException. Commands that share a port open it once per
        /// command.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            short retCode = 0;
            bool failFlag = false;            
            // Runs first so fPattern holds this run's name and mode before runMonitor opens the
            // report file.
            this.SaveFileMode();

            if (loggerList.Count > 0)
            {
                foreach (LogPattern logPtn in loggerList)
                {
                    try
                    {
                        retCode = IOAPI.uart_Open(logPtn.io.usePort,
                            baud[logPtn.io.useBaudrate],
                            (byte)logPtn.io.useDataBit,
                            (byte)logPtn.io.useParity,
                            (byte)logPtn.io.useStopBit);
                        this.sbar.Text = "Open COM Port " + logPtn.io.usePort.ToString() + " OK";
                    }
                    catch (IOException ioEx)
                    {
                        MessageBox.Show("Open COM Port error code =" + retCode.ToString() + " ;" + ioEx.Message, "Error");
                        failFlag = true;
                    }
                }
                // One failed open closes the ports of all commands, including the ones that
                // opened, and the run is not started.
                if (failFlag)
                {
                    foreach (LogPattern logPtn in loggerList)
                    {
                        IOAPI.uart_Close(logPtn.io.usePort);
                        this.sbar.Text = "Open COM Port " + logPtn.io.usePort.ToString() + " Failed and Closed";                        
                    }

                    return;
                }
            }
            
            // With an empty command list the run still starts, and runMonitor then only pumps
            // messages until Stop.
            totalLoopCnt = 0;
            runFlag = true;
            this.LV.Items.Clear();
            this.ChangeEnableOption(0);             
            // runMonitor does not return until runFlag is cleared, so this click handler stays on
            // the call stack for the whole run.
            this.runMonitor();            
        }

        private void frm_Logger_Activated(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Runs the logging loop on the UI thread. Each outer pass sends every command in order,
        /// and after each send it waits in a busy loop until the command's delay has passed.
        /// Between passes, Application.DoEvents lets the Stop, Pause and close events through. Each
        /// send updates that command's LV row and, when logging, writes one CSV row and switches to
        /// a new file when the hour changes.
        /// </summary>
        private void runMonitor()
        {
            long curTicks = 0;
            long spanTicks = 0;
            short ErrCode = 0;
            short RecDataLen = 0;
            short chksumStatus = 0;
            string response = string.Empty;
            bool isRspExpect = false;            
            string filepath = string.Empty;
            
            // Index of the last report name in cboReportList. Adding a name and incrementing this
            // selects the new entry.
            int loggedListIndex = this.cboReportList.Items.Count - 1;
            // Twelve columns, in the order logStr is built below. btnView_Click reads these
            // positions back and skips Time, Command Index and Compare Mode.
            string logHeader = "Time,Command Index,COM,Command,Response Data,Compared Data,Response Time,Compare Mode,Result,Send Count,Compared Error Count,Timeout Count";

            // Month M, day D and hour H give "M_D_H.csv" with no zero padding, so hour 9 ends in
            // "_9.csv" and hour 10 in "_10.csv". Together with reportPath and the base name this
            // forms the report path.
            fPattern.fileStamp = DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + ".csv";
            if (this.ckLogToFile.Checked)
            {
                filepath = reportPath + fPattern.fileName + fPattern.fileStamp;
                // saveMode 0 truncates the file and any other value appends. The header line is
                // written in both cases, so an appended file gets one header per run.
                if (fPattern.saveMode == 0)
                {                    
                    fPattern.useLog = new System.IO.StreamWriter(filepath, false, System.Text.Encoding.Default);
                }
                else
                {
                    fPattern.useLog = new System.IO.StreamWriter(filepath, true, System.Text.Encoding.Default);
                }
                fPattern.useLog.WriteLine(logHeader);
                fileClosed = false;
            }

            HiResTimer ht = new HiResTimer();
            LogPattern ptn; 

            // Each counter reset is written back to the list, so the change holds whether
            // LogPattern is a value type or a reference type.
            for (int i = 0; i < loggerList.Count; i++)
            {
                ptn = loggerList[i];
                ptn.errorCnt = 0;
                ptn.sendLoopCnt = 0;
                ptn.timeoutCnt = 0;
                loggerList[i] = ptn;
            }
            curTicks = 0;
            spanTicks = 0;            
            
            while (runFlag)
            {
                // While Pause is checked nothing is sent, and the outer loop only pumps messages.
                if (!this.ckPause.Checked)
                {
                    for (int i = 0; i < loggerList.Count; i++)
                    {
                        ErrCode = 0;
                        // The stamp the current hour would give. The file is changed below when it
                        // differs from fPattern.fileStamp.
                        string timeFlag = DateTime.Now.Month.ToString()
                            + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + ".csv";
                        // Row time such as "3_14_9:5:7:42", with month, day, hour, minute, second
                        // and millisecond, none zero padded.
                        string dateTime = DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_"
                            + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":"
                            + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString();
                        string logStr = string.Empty;                        

                        // Indices 0 to 5 hold the COM, command, response, compared text, response
                        // time and result, the first six LV columns in order.
                        string[] cells = new string[6];
                        ptn = loggerList[i];

                        logStr += dateTime + ",";
                        logStr += i.ToString() + ",";
                        // curTicks marks the start of this command's delay and preTicks the start
                        // of its response time. Both are read before the send.
                        curTicks = ht.Value;                        
                        ptn.preTicks = ht.Value;
                        // A command with span -1 (send only one time) goes out on the first pass
                        // alone; on later passes it starts as finished.
                        ptn.finished = ptn.nextCmdTicks == -1 && ptn.sendLoopCnt > 0;
                        spanTicks = ptn.nextCmdTicks;
                        // Inner busy loop for one command. ptn.finished makes the command go out
                        // once, and the loop then spins until spanTicks has passed since curTicks.
                        // The UI is not pumped while it spins, so Stop, Pause and closing wait
                        // until the span ends. With a span of -1 the loop ends right after the
                        // single send, or at once when it is finished.
                        do
                        {
                            if (!ptn.finished)
                            {
                                // Baud rate and frame format are set before every send because
                                // commands that share a port may use different settings.
                                IOAPI.uart_ChangeBaudrate(ptn.io.usePort, baud[ptn.io.useBaudrate]);
                                cells[0] = "COM" + ptn.io.usePort.ToString();
                                logStr += cells[0] + ",";
                                IOAPI.uart_ChangeFormat(ptn.io.usePort, (byte)ptn.io.useDataBit, (byte)ptn.io.useParity, (byte)ptn.io.useStopBit);
                                cells[1] = ptn.cmdPtn.cmd;
                                logStr += cells[1] + ",";
                                cells[3] = ptn.comparedStr;
                                ptn.errType = 0;
                                // Slot modules are reached through the backplane, so the slot is
                                // switched before each send.
                                if (ptn.io.slotLocate >= 0)
                                {
                                    Platform.ChangeToSlot((byte)ptn.io.slotLocate);    
                                }
                                if (ptn.io.useProtocol == (short)ModuleConstant.CommProtocol.DCON)
                                {
                                    // The DCON call returns its reply text through response,
                                    // together with its length and checksum status.
                                    ErrCode = IOAPI.doDCONCmd(ptn.io, ptn.cmdPtn, ref RecDataLen, ptn.cmdPtn.originalCmd, ref response, ref chksumStatus);
                                }
                                else
                                {
                                    Byte[] sendBytes;
                                    try
                                    {
                                        sendBytes = Modbus.ModbusStrToByte(ptn.cmdPtn.originalCmd);
                                    }
                                    catch (Exception formatEx)
                                    {
                                        // A Modbus command string that cannot be turned into bytes
                                        // stops the run at once, as Stop does, and the log file is
                                        // closed here. The report list update at the end of this
                                        // method is not reached.
                                        EventCenter.Raise("Command String Format Error", formatEx.Message);
                                        this.btnStop_Click(this, EventArgs.Empty);
                                        if (!fileClosed)
                                        {
                                            this.fPattern.useLog.Flush();
                                            this.fPattern.useLog.Close();
                                            fileClosed = true;
                                        }
                                        return;
                                    }
                                    // The reply buffer holds up to 1024 bytes. RecDataLen tells
                                    // ModbusByteToStr how many of them are valid.
                                    Byte[] recBytes = new Byte[1024];
                                    ErrCode = IOAPI.doModbusCmd(ptn.io, ptn.cmdPtn, (short)sendBytes.Length, sendBytes, ref RecDataLen, recBytes, ref chksumStatus);
                                    ptn.cmdPtn.cmd = ptn.cmdPtn.originalCmd;
                                    // A reply with a checksum error is still turned into text. Any
                                    // other error code is replaced by its entry in
                                    // Var.ErrorCodeStr, which then goes through the comparison
                                    // like a normal reply.
                                    if (ErrCode == 0 || ErrCode == (short)ModuleConstant.ErrorBit.ChecksumFail)
                                        ptn.cmdPtn.rec = Modbus.ModbusByteToStr(recBytes, RecDataLen);
                                    else
                                        ptn.cmdPtn.rec = Var.ErrorCodeStr[ErrCode];
                                    response = ptn.cmdPtn.rec;
                                }
                                // Counting here makes the first send of a run have sendLoopCnt 1,
                                // which is the test for creating the LV row below. Setting
                                // finished turns the rest of the do loop into a pure wait.
                                ptn.sendLoopCnt = ptn.sendLoopCnt + 1;
                                ptn.finished = true;
                                // Timeouts are counted in timeoutCnt with errType 2. Compare
                                // mismatches are counted in errorCnt with errType 1, so the
                                // counters never overlap.
                                if (ErrCode != (short)ModuleConstant.ErrorBit.IOTimeout)
                                {
                                    cells[2] = response;
                                    logStr += cells[2]+",";
                                    logStr += cells[3] + ",";
                                    // Full Match needs the whole reply to equal comparedStr, for
                                    // example "!017060" against "!017060".
                                    if (ptn.compareMode == (short)ModuleConstant.CompareMode.FullMatch)
                                    {
                                        if (response == ptn.comparedStr)
                                        {
                                            isRspExpect = true;
                                        }
                                        else
                                        {
                                            ptn.errType = 1;
                                            ptn.errorCnt = ptn.errorCnt + 1;
                                            isRspExpect = false;
                                        }
                                    }
                                    else if (ptn.compareMode == (short)ModuleConstant.CompareMode.LengthMatch)
                                    {
                                        // In length mode comparedStr must hold a decimal integer.
                                        // Any other text counts as a mismatch.
                                        if (int.TryParse(ptn.comparedStr, out int cmpLength) && response.Length == cmpLength)
                                        {
                                            // For example, the reply "!017060" has Length 7, so
                                            // comparedStr "7" counts as expected.
                                            isRspExpect = true;
                                        }
                                        else
                                        {
                                            ptn.errType = 1;
                                            ptn.errorCnt = ptn.errorCnt + 1;
                                            isRspExpect = false;
                                        }
                                    }
                                    else if (ptn.compareMode == (short)ModuleConstant.CompareMode.PartialMatch)
                                    {
                                        // Partial Match needs comparedStr anywhere in the reply:
                                        // "7060" is found in "!017060" at index 3. An empty
                                        // comparedStr matches any reply, because IndexOf("")
                                        // returns 0.
                                        if (response.IndexOf(ptn.comparedStr) >= 0)
                                            isRspExpect = true;
                                        else
                                        {
                                            ptn.errType = 1;
                                            ptn.errorCnt = ptn.errorCnt + 1;
                                            isRspExpect = false;
                                        }
                                    }
                                    else
                                    {
                                        // Any other mode, including None, counts every reply that
                                        // did not time out as expected, and no error is counted.
                                        isRspExpect = true;
                                    }                                    
                                }
                                else
                                {
                                    ptn.errType = 2;
                                    ptn.timeoutCnt = ptn.timeoutCnt + 1;
                                    cells[2] = "Timeout Error";
                                    logStr +="Timeout Error,";
                                    logStr += cells[3] + ",";
                                    isRspExpect = false;
                                }
                                
                                // The difference in ht ticks since preTicks. It includes the baud,
                                // format and slot changes made before the send as well as the
                                // exchange itself.
                                cells[4] = (ht.Value - ptn.preTicks).ToString();
                                logStr += cells[4] + ",";
                                // Mode names written to the report. They differ from the names
                                // SaveCmdConfig uses for the command file.
                                if(ptn.compareMode == (short)ModuleConstant.CompareMode.FullMatch)
                                    logStr += "Full Match,";
                                else if(ptn.compareMode == (short)ModuleConstant.CompareMode.LengthMatch)
                                    logStr += "String Length Match,";
                                else if(ptn.compareMode == (short)ModuleConstant.CompareMode.PartialMatch)
                                    logStr += "Partial Match,";
                                else
                                    logStr += "No Compared,";
                                cells[5] = isRspExpect.ToString();
                                logStr += cells[5] + ",";
                                // On the first pass every command is sent once in index order, so
                                // rows are added as 0, 1, 2 and so on, and LV.Items[i] is the row
                                // just added for command i.
                                if (ptn.sendLoopCnt == 1)
                                {
                                    ListViewItem item = new ListViewItem();
                                    item.Text = cells[0];
                                    this.LV.Items.Add(item);
                                    ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = cells[1];
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = cells[2];
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = cells[3];
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = cells[4];
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = cells[5];
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = ptn.sendLoopCnt.ToString();
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    logStr += ptn.sendLoopCnt.ToString() + ",";
                                    subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = ptn.errorCnt.ToString();
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    logStr += ptn.errorCnt.ToString() + ",";
                                    subItem = new ListViewItem.ListViewSubItem();
                                    subItem.Text = ptn.timeoutCnt.ToString();
                                    this.LV.Items[i].SubItems.Add(subItem);
                                    logStr += ptn.timeoutCnt.ToString() + ",";
                                }
                                else
                                {
                                    
                                    // Later sends update only the response, time, result and the
                                    // three counters. The COM, command and compared columns keep
                                    // the values from the first send.
                                    this.LV.Items[i].SubItems[2].Text = cells[2];
                                    this.LV.Items[i].SubItems[4].Text = cells[4];
                                    this.LV.Items[i].SubItems[5].Text = cells[5];
                                    this.LV.Items[i].SubItems[6].Text = ptn.sendLoopCnt.ToString();
                                    logStr += ptn.sendLoopCnt.ToString() + ",";
                                    this.LV.Items[i].SubItems[7].Text = ptn.errorCnt.ToString();
                                    logStr += ptn.errorCnt.ToString() + ",";
                                    this.LV.Items[i].SubItems[8].Text = ptn.timeoutCnt.ToString();
                                    logStr += ptn.timeoutCnt.ToString() + ",";
                                }
                                // Rows are written only while Log To File is checked and a file is
                                // open. Checking the box during a run that began unchecked writes
                                // nothing, because no writer was opened.
                                if (this.ckLogToFile.Checked && !this.fileClosed)
                                {
                                    // When the hour changes, the finished file's name is added to
                                    // cboReportList and selected, and a new file named with the
                                    // new stamp is opened with a header. For example, moving from
                                    // hour 9 to hour 10 closes "..._9.csv" and opens "..._10.csv".
                                    if (this.fPattern.fileStamp != timeFlag)
                                    {
                                        this.cboReportList.Items.Add(this.fPattern.fileName + this.fPattern.fileStamp);
                                        loggedListIndex++;
                                        this.cboReportList.SelectedIndex = loggedListIndex;
                                        this.fPattern.fileStamp = timeFlag;
                                        this.fPattern.useLog.Flush();
                                        this.fPattern.useLog.Close();
                                        filepath = reportPath + fPattern.fileName + fPattern.fileStamp;
                                        if (this.fPattern.saveMode == 0)
                                        {
                                            this.fPattern.useLog = new System.IO.StreamWriter(filepath, false, System.Text.Encoding.Default);
                                            this.fPattern.useLog.WriteLine(logHeader);
                                        }
                                        else
                                        {
                                            this.fPattern.useLog = new System.IO.StreamWriter(filepath, true, System.Text.Encoding.Default);
                                            this.fPattern.useLog.WriteLine(logHeader);
                                        }
                                    }
                                    // With Log Error Only checked, only rows with a mismatch or a
                                    // timeout are written. LV is updated either way.
                                    if (this.ckErrorOnly.Checked)
                                    {
                                        if (ptn.errType != 0)
                                        {
                                            this.fPattern.useLog.WriteLine(logStr);
                                        }
                                    }
                                    else
                                    {                                        
                                        this.fPattern.useLog.WriteLine(logStr);
                                    }
                                    // Flushing after every row pushes each line to the file at
                                    // once instead of holding it in the writer's buffer until
                                    // Close.
                                    this.fPattern.useLog.Flush();
                                }
                                // Stores the updated counters and flags back into the list for the
                                // next pass.
                                loggerList[i] = ptn;
                            }
                        } while ((ht.Value - curTicks) < spanTicks);
                    }
                    // Counted only for passes that actually sent, not while paused.
                    totalLoopCnt++;
                }
                // This is where Stop, Pause and the form's Close are processed during a run. Their
                // handlers change runFlag or ckPause, which the loop sees on its next check.
                Application.DoEvents();
            }
            // The current file's name is added unless it is already the selected entry, which
            // happens when a second run ends within the same hour as the previous one.
            if (this.cboReportList.Text != fPattern.fileName + fPattern.fileStamp)
            {
                this.cboReportList.Items.Add(fPattern.fileName + fPattern.fileStamp);
                loggedListIndex++;
                this.cboReportList.SelectedIndex = loggedListIndex;
            }
            // Skipped when the Closing handler or the format-error path has already closed the
            // writer and set fileClosed.
            if (!fileClosed)
            {
                this.fPattern.useLog.Flush();
                this.fPattern.useLog.Close();
            }
            fileClosed = true;                
        }

        /// <summary>
        /// Clears runFlag and closes the port of every command, then restores the idle controls.
        /// When clicked during a run, runMonitor finishes after its current DoEvents call returns.
        /// The status bar ends up showing the last command's port.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            runFlag = false;
            this.ChangeEnableOption(1);
            foreach (LogPattern logPtn in loggerList)
            {
                IOAPI.uart_Close(logPtn.io.usePort);
                this.sbar.Text = "Stop Data Logger COM Port " + logPtn.io.usePort.ToString() + " Closed";
            }
        }

        /// <summary>
        /// Stops the run and closes the report file before anything else, so runMonitor, which may
        /// still be on the stack, finds fileClosed set and does not close it again. It then removes
        /// the EventCenter handlers, which works with new delegates because delegates for the same
        /// method and target compare equal, and closes every command's port.
        /// </summary>
        private void frm_Logger_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            runFlag = false;
            if (!fileClosed)
            {
                this.fPattern.useLog.Flush();
                this.fPattern.useLog.Close();
                fileClosed = true;
            }
            try
            {
                EventCenter.doConfigEvent -= new EventCenter.ConfigEventHandler(OnConfigEvent);
                EventCenter.ExceptionEvent -= new EventCenter.ExceptionHandler(OnExceptionMessage);
                EventCenter.SearchingEvent -= new EventCenter.SearchingProgressHandler(OnSearchChangeEvent);
                EventCenter.FindIOEvent -= new EventCenter.IOFoundEventHandler(OnSearchEvent);                
                if (loggerList.Count > 0)
                {
                    foreach (LogPattern logPtn in loggerList)
                    {
                        IOAPI.uart_Close(logPtn.io.usePort);                        
                    }
                }
            }
            catch (Exception ex)
            {
                runFlag = false;
            }  
        }

        /// <summary>
        /// Saves the command list through a save dialog. The chosen path is split at '\\' or '/',
        /// and the folder is rebuilt with a trailing backslash. ".csv" is always appended, so
        /// "cmds" is saved as "cmds.csv" and "cmds.txt" as "cmds.txt.csv". configFile and
        /// configPath then point at this file for later saves by Modify.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string appPath = FileUtil.GetAppPath() + "cmd_config\\";
            FileUtil.MKDir(appPath);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = appPath;
            
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = saveFileDialog.FileName;
                string[] path = fileName.Split('\\', '/');                
                string file = path[path.Length - 1];
                appPath = string.Empty;
                for (int i = 0; i < path.Length - 1; i++)
                    appPath += path[i] + "\\";
                configFile = file;
                configPath = appPath;
                SaveCmdConfig(appPath, file + ".csv");
            }
        }

        /// <summary>
        /// Writes one row per command in header order to path\fileName, replacing any earlier
        /// content. btnLoad_Click reads these fields back by position.
        /// </summary>
        private void SaveCmdConfig(string path, string fileName)
        {
            string header = "COM,Protocol,Baudrate,DataFormat,Checksum,Address,Slot,Timeout(ms),Timespan(ms),SendCmd,ComparedStr,ComparedMode";
            List<string> tmpList = new List<string>();            
            for (int i = 0; i < loggerList.Count; i++)
            {
                LogPattern logPtn = loggerList[i];
                string item = string.Empty;
                item += "COM" + logPtn.io.usePort.ToString() + ",";
                if (logPtn.io.useProtocol == (short)ModuleConstant.CommProtocol.DCON)
                    item += "DCON,";
                else if (logPtn.io.useProtocol == (short)ModuleConstant.CommProtocol.ModbusRTU)
                    item += "RTU,";
                else if (logPtn.io.useProtocol == (short)ModuleConstant.CommProtocol.ModbusASCII)
                    item += "ASCII,";
                // The rate is written in bits per second, for example code 10 as "115200", and
                // btnLoad_Click parses it back from that text.
                item += baud[logPtn.io.useBaudrate].ToString() + ",";
                if (logPtn.io.useStopBit == 2)
                    item += "N82,";
                else if (logPtn.io.useParity == 2)
                    item += "E81,";
                else if (logPtn.io.useParity == 1)
                    item += "O81,";
                else
                    item += "N81,";
                item += logPtn.io.useChecksum.ToString() + ",";
                // The address is written in hexadecimal, so 10 becomes "A", and btnLoad_Click
                // parses it with base 16.
                item += logPtn.io.netAddress.ToString("X") + ",";
                item += logPtn.io.slotLocate.ToString() + ",";
                item += logPtn.io.useTimeout.ToString() + ",";
                item += logPtn.nextCmdTicks.ToString() + ",";
                item += logPtn.cmdPtn.originalCmd + ",";
                item += logPtn.comparedStr + ",";
                // Every mode other than Full Match and Length Match is written as "Partial Match",
                // so it comes back as Partial Match on load.
                if (logPtn.compareMode == (short)ModuleConstant.CompareMode.FullMatch)
                    item += "Full Match,";
                else if (logPtn.compareMode == (short)ModuleConstant.CompareMode.LengthMatch)
                    item += "Length Match,";
                else
                    item += "Partial Match,";
                tmpList.Add(item);
            }
            Log reportLog = new Log(path, fileName);
            reportLog.OpenOverwrite(header);
            reportLog.Overwrite(tmpList);
        }

        /// <summary>
        /// The command list is replaced only when the chosen file holds commands.
        /// </summary>
        private void btnLoad_Click(object sender, EventArgs e)
        {
            // The extension of the chosen file is cut at its first dot and ".csv" is read instead,
            // so choosing "cmds.txt" reads "cmds.csv". The first line is taken as the header and
            // skipped, so a file with only a header changes nothing.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = FileUtil.GetAppPath() + "cmd_config\\";
            string appPath = FileUtil.GetAppPath() + "cmd_config\\";            
            FileUtil.MKDir(appPath);              
            
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string[] path = openFileDialog.FileName.Split('\\', '/');
                configFile = path[path.Length - 1];
                string[] file = configFile.Split('.');
                configFile = file[0]; 
                appPath = string.Empty;
                for (int i = 0; i < path.Length - 1; i++)
                    appPath += path[i] + "\\";
                Log configLog = new Log(appPath, configFile + ".csv");
                List<string> cfgList = configLog.ReadAll(-1, ',', 0, true);
                int serial = 0;
                if (cfgList.Count > 1)
                {
                    loggerList = new List<LogPattern>();
                    this.lstCmd.Items.Clear();
                    foreach (string dataLine in cfgList)
                    {
                        if (serial > 0)
                        {
                            string[] field = dataLine.Split(',');
                            LogPattern logPtn = new LogPattern();
                            logPtn.io = new CIO();
                            // Fields are read by position, so a row with fewer than twelve fields
                            // throws IndexOutOfRangeException, and a non-numeric value in the
                            // numeric fields makes Convert throw FormatException. Neither is
                            // caught here.
                            logPtn.io.usePort = Convert.ToInt16(field[0].Substring(3));
                            if (field[1] == "DCON")
                                logPtn.io.useProtocol = (short)ModuleConstant.CommProtocol.DCON;
                            else if (field[1] == "RTU")
                                logPtn.io.useProtocol = (short)ModuleConstant.CommProtocol.ModbusRTU;
                            else if (field[1] == "ASCII")
                                logPtn.io.useProtocol = (short)ModuleConstant.CommProtocol.ModbusASCII;

                            // The rate text is mapped to the SerialBaudrate constants, and any
                            // unknown text becomes 9600.
                            if (field[2] == "115200")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_115200;
                            else if (field[2] == "57600")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_57600;
                            else if (field[2] == "38400")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_38400;
                            else if (field[2] == "19200")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_19200;
                            else if (field[2] == "9600")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_9600;
                            else if (field[2] == "4800")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_4800;
                            else if (field[2] == "2400")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_2400;
                            else if (field[2] == "1200")
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_1200;
                            else
                                logPtn.io.useBaudrate = (short)ModuleConstant.SerialBaudrate.BR_9600;

                            // Unknown format text falls back to N81, that is parity 0 and 1 stop
                            // bit.
                            logPtn.io.useDataBit = 8;
                            if (field[3] == "N81")
                            {
                                logPtn.io.useParity = 0;
                                logPtn.io.useStopBit = 1;
                            }
                            else if (field[3] == "N82")
                            {
                                logPtn.io.useParity = 0;
                                logPtn.io.useStopBit = 2;
                            }
                            else if (field[3] == "E81")
                            {
                                logPtn.io.useParity = 2;
                                logPtn.io.useStopBit = 1;
                            }
                            else if (field[3] == "O81")
                            {
                                logPtn.io.useParity = 1;
                                logPtn.io.useStopBit = 1;
                            }
                            else
                            {
                                logPtn.io.useParity = 0;
                                logPtn.io.useStopBit = 1;
                            }
                            logPtn.io.useChecksum = Convert.ToInt16(field[4]);
                            logPtn.io.netAddress = Convert.ToInt16(field[5], 16);
                            logPtn.io.slotLocate = Convert.ToInt16(field[6]);
                            logPtn.io.useTimeout = Convert.ToInt16(field[7]);                            
                            logPtn.nextCmdTicks = Convert.ToInt32(field[8]);
                            logPtn.cmdPtn = new CmdDebug("Cmd" + (serial - 1).ToString());                            
                            logPtn.cmdPtn.cmd = field[9];
                            logPtn.cmdPtn.originalCmd = field[9];
                            logPtn.comparedStr = field[10];
                            this.lstCmd.Items.Add("[" + (serial - 1).ToString() + "]" + logPtn.cmdPtn.cmd + "==>" + logPtn.comparedStr);
                            if (field[11] == "Full Match")
                                logPtn.compareMode = (short)ModuleConstant.CompareMode.FullMatch;
                            else if (field[11] == "Length Match")
                                logPtn.compareMode = (short)ModuleConstant.CompareMode.LengthMatch;
                            else
                                logPtn.compareMode = (short)ModuleConstant.CompareMode.PartialMatch;
                            loggerList.Add(logPtn);
                        }
                        serial++;
                    }
                    // Selecting the first command fires lstCmd_SelectedIndexChanged, which loads
                    // it into the editor.
                    this.lstCmd.SelectedIndex = 0;
                    // Later Modify clicks re-save into this folder under configFile + ".csv".
                    configPath = appPath;
                }
            }
        }

        /// <summary>
        /// Sets backPlanePort for the platform, rebuilds cboSlotList either as the slot list
        /// (backplane port) or as the address list with address 1 preselected, and enables it. It
        /// then loads the module list of the interface on the selected COM port, if there is one.
        /// </summary>
        private void cboClientPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.Neptune ||
                Utility.OSPlatform == (short)ModuleConstant.PlatformType.NeptunePro)
            {
                backPlanePort = 0;
            }
            else if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.XP8K ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.WinCE ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.ET7084)
                backPlanePort = 1;

            if (this.cboClientPort.Text == "COM" + backPlanePort.ToString())                
            {
                this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Backplane, 0, true);            
            }
            else
            {
                this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Local, 1, true);
            }
            if (this.cboClientPort.SelectedIndex != -1)
            {
                string selectedPort = (string)this.cboClientPort.Items[this.cboClientPort.SelectedIndex];                
                short defaultPort = Convert.ToInt16(selectedPort.Substring(3));
                int clientIndex = this.GetClientPortIndex(defaultPort);
                if (clientIndex != -1)
                {
                    LoadClientIOList(clientIndex);
                }
            }
        }
        /// <summary>
        /// Returns the position of the last interface in IOAPI.InterfaceContainer whose portIndex
        /// equals portNo, or -1 when none matches or the container is empty.
        /// </summary>
        private int GetClientPortIndex(int portNo)
        {
            int portIndex = -1;
            int clientIndex = 0;
            if (IOAPI.InterfaceContainer.Count > 0)
            {                
                foreach (ClientInterface clientData in IOAPI.InterfaceContainer)
                {
                    if (portNo == clientData.portIndex)
                    {
                        portIndex = clientIndex;
                    }
                    clientIndex++;
                }                
            }
            return portIndex;
        }
        /// <summary>
        /// Skips the load when no interface exists. The index itself is not range-checked here.
        /// </summary>
        private void LoadClientIOList(int clientIndex)
        {            
            if(IOAPI.InterfaceContainer.Count > 0)
            {                
                LoadClientIO(clientIndex);
            }
        }
        /// <summary>
        /// Fills the editor from the module picked in lstID through its shared index into
        /// portIOList. Any exception, including an index past the end of portIOList, is written to
        /// the console with both counts instead of being shown.
        /// </summary>
        private void lstID_SelectedIndexChanged(object sender, EventArgs e)
        {            
            if (this.lstID.SelectedIndex != -1)
            {
                try
                {
                    CIO io = portIOList[this.lstID.SelectedIndex];
                    this.UpdateFunction(io);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message + "  ioCnt ={0}, index ={1}", portIOList.Count, this.lstID.SelectedIndex);
                }
            }
        }
        /// <summary>
        /// Copies a module's port, protocol, format, checksum, baud code, timeout and slot or
        /// address into the editor, then loads the command names the module supports into
        /// cboCmdSelector. The port loop parses every item after "COM" as a number.
        /// </summary>
        private void UpdateFunction(CIO io)
        {            
            int foundPortIndex = 0;
            foreach (string portName in this.cboComport.Items)
            {
                if (Convert.ToInt16(portName.Substring(3)) == io.usePort)
                {
                    this.cboComport.SelectedIndex = foundPortIndex;
                    break;
                }
                foundPortIndex++;
            }

            if (io.useProtocol == (short)ModuleConstant.CommProtocol.DCON)
                this.cboProtocol.SelectedIndex = 0;
            else if (io.useProtocol == (short)ModuleConstant.CommProtocol.ModbusRTU)
                this.cboProtocol.SelectedIndex = 1;
            else if (io.useProtocol == (short)ModuleConstant.CommProtocol.ModbusASCII)
                this.cboProtocol.SelectedIndex = 2;
            else
            {
                MessageBox.Show("Unknow Protocol " + io.useProtocol.ToString(), "Error");
            }

            if (io.useStopBit == 2)
                this.cboFormat.SelectedIndex = 1;
            else if (io.useParity == 2)
                this.cboFormat.SelectedIndex = 2;
            else if (io.useParity == 1)
                this.cboFormat.SelectedIndex = 3;
            else
                this.cboFormat.SelectedIndex = 0;
            // The checksum combo applies only to DCON. Protocols with a larger constant disable it
            // and leave its selection as it was.
            if (io.useProtocol > (short)ModuleConstant.CommProtocol.DCON)
            {
                this.cboChecksum.Enabled = false;
            }
            else
            {
                this.cboChecksum.Enabled = true;
                this.cboChecksum.SelectedIndex = io.useChecksum;
            }
            this.cboBaudrate.SelectedIndex = 10 - io.useBaudrate;
            bool found = false;
            for (int i = 0; i < timeoutArr.Length; i++)
            {
                if (io.useTimeout == timeoutArr[i])
                {
                    found = true;
                    this.cboTimeout.SelectedIndex = i;
                }
            }
            if (!found)
                this.cboTimeout.SelectedIndex = 0;
            if (io.slotLocate == -1)
                this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Local, io.netAddress, false);
            else if (io.module.ru87K != false)
                this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Local, io.netAddress, false);
            else
                this.UpdateCboAddress((int)ModuleConstant.ExpandMode.Backplane, io.slotLocate, false);

            this.cboCmdSelector.Items.Clear();

            List<string> cmdSet = new List<string>();
            // If no names are loaded the selector is empty, and selecting index 0 below throws
            // ArgumentOutOfRangeException, which lstID_SelectedIndexChanged catches and writes to
            // the console.
            if (CmdParser.LoadSupportCmdName(io, cmdSet))
            {
                foreach (string cmdName in cmdSet)
                {
                    this.cboCmdSelector.Items.Add(cmdName);
                }
            }
            // Selecting index 0 fires cboCmdSelector_SelectedIndexChanged_1, which fills
            // txtSendCmd with that command.
            this.cboCmdSelector.SelectedIndex = 0;
            this.txtCmpResponse.Text = io.module.searchedIDResult;            
        }

        /// <summary>
        /// Sets backPlanePort for the platform. The backplane port gets the enabled slot list, and
        /// any other port disables the combo with nothing selected, so btnAdd_Click then stores
        /// address -1 unless an address list is loaded first.
        /// </summary>
        private void cboComport_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.Neptune ||
                Utility.OSPlatform == (short)ModuleConstant.PlatformType.NeptunePro)
            {
                backPlanePort = 0;
            }
            else if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.XP8K ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.WinCE ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.ET7084)
                backPlanePort = 1;

            if (this.cboComport.Text == "COM" + backPlanePort.ToString())
            {
                this.LoadSlotList();                
            }
            else
            {
                this.cboSlotList.Enabled = false;
                this.cboSlotList.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Fills cboSlotList with one entry per slot. Neptune and NeptunePro use "Slot0" to
        /// "Slot(n-1)", while XP8K, WinCE and ET7084 use "Slot1" to "Slotn", which is why callers
        /// add or subtract 1 on those platforms. For a count of 8 that gives Slot0 to Slot7, or
        /// Slot1 to Slot8. The count is cast to byte.
        /// </summary>
        private void LoadSlotList()
        {
            this.cboSlotList.Enabled = true;
            int slotCnt = 0;
            this.cboSlotList.Items.Clear();
            if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.Neptune ||
                Utility.OSPlatform == (short)ModuleConstant.PlatformType.NeptunePro)
            {
                slotCnt = (byte)Platform.GetSlotCount();
                for (int i = 0; i < slotCnt; i++)
                {
                    this.cboSlotList.Items.Add("Slot" + i.ToString());
                }
            }
            else if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.XP8K ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.WinCE ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.ET7084)
            {
                slotCnt = (byte)(Platform.GetSlotCount() + 1);
                for (int i = 1; i < slotCnt; i++)
                {
                    this.cboSlotList.Items.Add("Slot" + i.ToString());
                }
            }            
        }
        /// <summary>
        /// Rewrites the selected command from the editor with the same conversions as btnAdd_Click,
        /// keeping its position and its "Cmd" name. It then saves the whole list to configPath +
        /// configFile + ".csv" whenever configPath is not empty, even with nothing selected, and
        /// disables Modify until another command is picked.
        /// </summary>
        private void btnModify_Click(object sender, EventArgs e)
        {
            int idx = this.lstCmd.SelectedIndex;
            if(idx != -1)
            {
                LogPattern logPtn = loggerList[idx];
                logPtn.io.usePort = Convert.ToInt16(this.cboComport.Text.Substring(3));
                logPtn.io.useBaudrate = (short)(10 - this.cboBaudrate.SelectedIndex);
                logPtn.io.useChecksum = (short)this.cboChecksum.SelectedIndex;
                if (logPtn.io.usePort == backPlanePort)
                {
                    if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.Neptune ||
                        Utility.OSPlatform == (short)ModuleConstant.PlatformType.NeptunePro)
                    {
                        logPtn.io.slotLocate = (short)this.cboSlotList.SelectedIndex;
                    }
                    else
                    {
                        logPtn.io.slotLocate = (short)(this.cboSlotList.SelectedIndex + 1);
                    }
                    logPtn.io.netAddress = 0;
                }
                else
                {
                    logPtn.io.slotLocate = -1;
                    logPtn.io.netAddress = (short)this.cboSlotList.SelectedIndex;
                }

                if (this.cboProtocol.SelectedIndex > 1)
                    logPtn.io.useProtocol = (short)ModuleConstant.CommProtocol.ModbusASCII;
                else
                    logPtn.io.useProtocol = (short)this.cboProtocol.SelectedIndex;

                if (this.cboFormat.SelectedIndex == 0)
                {
                    logPtn.io.useDataBit = 8;
                    logPtn.io.useParity = 0;
                    logPtn.io.useStopBit = 1;
                }
                else if (this.cboFormat.SelectedIndex == 1)
                {
                    logPtn.io.useDataBit = 8;
                    logPtn.io.useParity = 0;
                    logPtn.io.useStopBit = 2;

                }
                else if (this.cboFormat.SelectedIndex == 2)
                {
                    logPtn.io.useDataBit = 8;
                    logPtn.io.useParity = 2;
                    logPtn.io.useStopBit = 1;
                }
                else if (this.cboFormat.SelectedIndex == 3)
                {
                    logPtn.io.useDataBit = 8;
                    logPtn.io.useParity = 1;
                    logPtn.io.useStopBit = 1;
                }
                logPtn.io.useTimeout = (short)timeoutArr[this.cboTimeout.SelectedIndex];
                if (this.cboSpan.SelectedIndex <= this.cboTimeout.SelectedIndex)
                {
                    this.cboSpan.SelectedIndex = this.cboTimeout.SelectedIndex;                    
                    logPtn.nextCmdTicks = spanArr[this.cboTimeout.SelectedIndex];
                }
                else
                {
                    logPtn.nextCmdTicks = spanArr[this.cboSpan.SelectedIndex];
                }
                logPtn.cmdPtn = new CmdDebug("Cmd" + idx.ToString());                
                logPtn.cmdPtn.cmd = this.txtSendCmd.Text;
                logPtn.cmdPtn.originalCmd = this.txtSendCmd.Text;
                logPtn.comparedStr = this.txtCmpResponse.Text;
                this.lstCmd.Items[idx] = "[" +idx.ToString()+"]" + logPtn.cmdPtn.cmd +"==>"+ logPtn.comparedStr;
                logPtn.compareMode = (short)this.cboCmpMode.SelectedIndex;
                loggerList[idx] = logPtn;                
            }
            if (configPath != string.Empty)
            {
                this.SaveCmdConfig(configPath, configFile + ".csv");
            }
            this.btnModify.Enabled = false;
        }

        /// <summary>
        /// Shows the soft input panel when either command text box gets focus. Focus on the edit
        /// page itself hides it again.
        /// </summary>
        private void ShowKeyBoard(object sender, EventArgs e)
        {
            this.inputPanel1.Enabled = true;
        }

        private void tbEditPage_GotFocus(object sender, EventArgs e)
        {
            this.inputPanel1.Enabled = false;
        }

        /// <summary>
        /// None clears and locks the compared text. The other modes put a prompt in the box, and
        /// for Length Match that prompt must be replaced by a number before adding. Because Load
        /// selects index 0, the designer's sample reply is replaced by "Input Compared Data".
        /// </summary>
        private void cboCmpMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cboCmpMode.SelectedIndex == (int)ModuleConstant.CompareMode.None)
            {
                this.txtCmpResponse.Text = "";
                this.txtCmpResponse.Enabled = false;
            }
            else
            {
                if (this.cboCmpMode.SelectedIndex == (int)ModuleConstant.CompareMode.LengthMatch)
                    this.txtCmpResponse.Text = "Input Data Length";
                else
                    this.txtCmpResponse.Text = "Input Compared Data";
                this.txtCmpResponse.Enabled = true;
            }
        }

        /// <summary>
        /// Toggles between starting and stopping a module search on the COM port chosen in
        /// cboClientPort, using the button text as the state. lstID is disabled at the start of
        /// every click, and StopSearch enables it again. After stopping, the module list is
        /// reloaded from the interface on that port.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            this.lstID.Enabled = false;
            if (this.cboClientPort.SelectedIndex == -1)
                return;            
            port = Convert.ToInt16(this.cboClientPort.Text.Substring(3));
            if (this.btnSearch.Text == "Start Search")
            {
                this.btnSearch.Text = "Stop Search";
                this.StartSearch(port);
            }
            else
            {
                this.btnSearch.Text = "Start Search";
                this.StopSearch(port);
                int index = this.GetClientPortIndex(port);
                LoadClientIOList(index);
            }
        }
        /// <summary>
        /// Sets searchFlag and the search port, then either scans the backplane or opens the COM
        /// port and scans it. Port 0 counts as the backplane on Neptune and NeptunePro, and port 1
        /// on XP8K, WinCE and ET7084. Unknown platforms always run the COM scan. Results arrive
        /// through SearchingEvent and FindIOEvent, handled by the two methods below.
        /// </summary>
        private void StartSearch(int p)
        {
            searchFlag = true;

            if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.Neptune)
            {
                if (p == 0)
                {
                    Utility.sOption.portNumber = (short)p;
                    this.ClearLstV();
                    Utility.SearchBackPlane();
                }
                else
                {
                    Utility.sOption.portNumber = (short)p;
                    Document.SaveSearchOption();
                    this.ClearLstV();
                    Utility.OpenCom(p);
                    Utility.SearchComport();
                }

            }
            else if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.XP8K)
            {
                if (p == 1)
                {
                    Utility.sOption.portNumber = (short)p;
                    this.IOList.Clear();
                    this.ClearLstV();
                    Utility.SearchBackPlane();
                }
                else
                {
                    Utility.sOption.portNumber = (short)p;
                    Document.SaveSearchOption();
                    this.ClearLstV();
                    Utility.OpenCom(p);
                    Utility.SearchComport();
                }
            }
            else if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.WinCE)
            {
                if (p == 1)
                {
                    Utility.sOption.portNumber = (short)p;
                    this.ClearLstV();
                    Utility.SearchBackPlane();
                }
                else
                {
                    Utility.sOption.portNumber = (short)p;
                    Document.SaveSearchOption();
                    this.IOList.Clear();
                    this.ClearLstV();
                    Utility.OpenCom(p);
                    Utility.SearchComport();
                }
            }
            else if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.ET7084)
            {
                if (p == 1)
                {
                    Utility.sOption.portNumber = (short)p;
                    this.ClearLstV();
                    Utility.SearchBackPlane();
                }
                else
                {
                    Utility.sOption.portNumber = (short)p;
                    Document.SaveSearchOption();
                    this.IOList.Clear();
                    this.ClearLstV();
                    Utility.OpenCom(p);
                    Utility.SearchComport();
                }
            }
            else if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.NeptunePro)
            {
                if (p == 0)
                {
                    Utility.sOption.portNumber = (short)p;
                    this.ClearLstV();
                    Utility.SearchBackPlane();
                }
                else
                {
                    Utility.sOption.portNumber = (short)p;
                    Document.SaveSearchOption();
                    this.IOList.Clear();
                    this.ClearLstV();
                    Utility.OpenCom(p);
                    Utility.SearchComport();
                }
            }
            else
            {
                Utility.sOption.portNumber = (short)p;
                Document.SaveSearchOption();
                this.ClearLstV();
                Utility.OpenCom(p);
                Utility.SearchComport();
            }
            // The search options are saved again after every branch, so the port number set above
            // is stored in each case.
            Document.SaveSearchOption();
        }
        private void ClearLstV()
        {
            this.lstID.Items.Clear();
        }
        /// <summary>
        /// Clearing searchFlag makes later search events from the scan do nothing on this form, and
        /// the COM port opened for the scan is closed.
        /// </summary>
        private void StopSearch(short p)
        {
            this.lstID.Enabled = true;            
            searchFlag = false;
            Utility.CloseCom(p);
        }       
        /// <summary>
        /// Shows search progress in the status bar during a search. The parity text is chosen by
        /// the first set option in the order N81, N82, Even, Odd, with index 0 if none is set. An
        /// address of 10, for example, shows as "Address:10[0Ah]".
        /// </summary>
        private void OnSearchChangeEvent(CIO io)
        {
            if (searchFlag)
            {
                int index = 0;
                if (Utility.sOption.useN81)
                    index = 0;
                else if (Utility.sOption.useN82)
                    index = 1;
                else if (Utility.sOption.useEven)
                    index = 2;
                else if (Utility.sOption.useOdd)
                    index = 3;
                string statusText = "COM:" + Utility.sOption.portNumber.ToString() + "[" + Var.parityS[index] + "]";

                if (io.slotLocate >= 0)
                {
                    statusText += " || Slot:" + io.slotLocate.ToString() + String.Format("[{0:X2}h]", io.slotLocate);
                }
                else
                {
                    statusText += " || Address:" + io.netAddress.ToString() + String.Format("[{0:X2}h]", io.netAddress);
                }
                statusText += " || Baud Rate:" + Var.BaudRateSelection[io.useBaudrate].ToString();
                statusText += " || Checksum:" + Var.checksumStr[io.useChecksum];
                this.sbar.Text = statusText;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Adds each found module to lstID and IOList during a search, but only if its protocol
        /// constant is below ModbusRTU and its ID does not start with "80" or "81".
        /// </summary>
        private void OnSearchEvent(CIO io)
        {
            if (searchFlag)
            {
                if (io.useProtocol < (short)ModuleConstant.CommProtocol.ModbusRTU &&
                    io.module.ID.Substring(0, 2) != "80" && io.module.ID.Substring(0, 2) != "81")
                {
                    if (io.slotLocate == -1)
                    {
                        this.lstID.Items.Add("AA[" + io.netAddress.ToString() + "]," + io.module.ID);
                    }
                    else
                    {                        
                        this.lstID.Items.Add("S[" + io.slotLocate.ToString() + "]," + io.module.ID);
                    }
                    IOList.Add(io);                    
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Puts the named command's text for the module selected in lstID into txtSendCmd. The
        /// first name gets the module's searched ID reply as its expected response, and every other
        /// name clears it.
        /// </summary>
        private void cboCmdSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lstID.SelectedIndex != -1)
            {
                CIO io = portIOList[this.lstID.SelectedIndex];
                CmdDebug cmdUt = new CmdDebug("");
                if (this.cboCmdSelector.SelectedIndex != -1)
                {
                    string cmdName = this.cboCmdSelector.Items[this.cboCmdSelector.SelectedIndex].ToString();
                    cmdUt.cmdName = cmdName;
                    CmdParser.GetCmdByName(io, ref cmdUt);
                }
                this.txtSendCmd.Text = cmdUt.cmd;
                if (this.cboCmdSelector.SelectedIndex == 0)
                    this.txtCmpResponse.Text = io.module.searchedIDResult;
                else
                    this.txtCmpResponse.Text = "";
            }
        }
        /// <summary>
        /// addType chooses between the slot list and a 256-entry address list, and address is
        /// preselected in it. On the backplane, Neptune uses the slot as the index, while the other
        /// platforms subtract 1, so slot 3 selects "Slot3" at index 2 and slot 0 selects index 0.
        /// The address list runs from "0[00h]" to "255[FFh]", so the address is its own index and
        /// must be between 0 and 255.
        /// </summary>
        private void UpdateCboAddress(int addType, int address, bool enable)
        {
            if (addType == (int)ModuleConstant.ExpandMode.Backplane)
            {
                this.lbAA.Text = "Slot";
                LoadSlotList();
                if (Utility.OSPlatform == (short)ModuleConstant.PlatformType.Neptune ||
                    Utility.OSPlatform == (short)ModuleConstant.PlatformType.NeptunePro)
                    this.cboSlotList.SelectedIndex = address;
                else
                {
                    if(address == 0)
                        this.cboSlotList.SelectedIndex = 0;
                    else
                        this.cboSlotList.SelectedIndex = address - 1;
                }
            }
            else
            {
                this.lbAA.Text = "Address";
                this.cboSlotList.Items.Clear();
                for (int i = 0; i <= 0XFF; i++)
                {
                    this.cboSlotList.Items.Add(i.ToString() + "[" + i.ToString("X2") + "h]");
                }
                this.cboSlotList.SelectedIndex = address;
            }
            cboSlotList.Enabled = enable;
        }

        /// <summary>
        /// Replaces the live view with the rows of the report selected in cboReportList, read from
        /// reportPath. The first line, the header, is dropped. Fields 2 to 6 and 8 to 11 fill the
        /// nine columns, skipping Time, Command Index and Compare Mode, matching the order
        /// runMonitor writes.
        /// </summary>
        private void btnView_Click(object sender, EventArgs e)
        {
            if (this.cboReportList.Items.Count > 0)
            {
                string logFile = (string)this.cboReportList.Items[this.cboReportList.SelectedIndex];
                this.LV.Items.Clear();
                Log reportLog = new Log(reportPath, logFile);
                List<string> dataList = reportLog.ReadAll(-1, ',', 0, true);
                dataList.RemoveAt(0);
                string[] field;
                int index = 0;
                foreach (string dataLine in dataList)
                {
                    field = dataLine.Split(',');
                    ListViewItem item = new ListViewItem();
                    item.Text = field[2];
                    this.LV.Items.Add(item);
                    ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[3];
                    this.LV.Items[index].SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[4];
                    this.LV.Items[index].SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[5];
                    this.LV.Items[index].SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[6];
                    this.LV.Items[index].SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[8];
                    this.LV.Items[index].SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[9];
                    this.LV.Items[index].SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[10];
                    this.LV.Items[index].SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Text = field[11];
                    this.LV.Items[index].SubItems.Add(subItem);
                    index++;                    
                }
            }
        }

        /// <summary>
        /// Fills the send command from CmdParser for the module selected in lstID and the selected
        /// command name. Index 0 expects the module's searched ID reply, and other commands start
        /// with an empty expected response. With no module selected nothing changes.
        /// </summary>
        private void cboCmdSelector_SelectedIndexChanged_1(object sender, EventArgs e)
        {

            if (this.lstID.SelectedIndex != -1)
            {

                CIO io = portIOList[this.lstID.SelectedIndex];
                CmdDebug cmdUt = new CmdDebug("");
                if (this.cboCmdSelector.SelectedIndex != -1)
                {
                    string cmdName = this.cboCmdSelector.Items[this.cboCmdSelector.SelectedIndex].ToString();
                    cmdUt.cmdName = cmdName;
                    CmdParser.GetCmdByName(io, ref cmdUt);
                }
                this.txtSendCmd.Text = cmdUt.cmd;
                if (this.cboCmdSelector.SelectedIndex == 0)
                    this.txtCmpResponse.Text = io.module.searchedIDResult;
                else
                    this.txtCmpResponse.Text = "";
            }
        }
    }
}
