/*
 * Shows the access log of the URL given in the "url" query string. The URL is mapped to the same
 * XML path that Write.aspx records into, read under the shared lock into the DataSet from
 * CreateDataSet, and bound to the grid on first load. Page_Load runs on every request, postbacks
 * included, before the click and sort handlers, so m_dataSet is rebuilt before they use it. Header
 * clicks sort the grid with a per-column direction kept in ViewState, and the button sends the
 * table as a Shift-JIS CSV download.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Web.Security;
using System.Text;
using NLibBasis;

namespace tAccessLogSystem
{
	public class WebForm1 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label LabelTargetURL;
		protected System.Web.UI.WebControls.DataGrid DataGridLog;
		protected System.Web.UI.WebControls.Button ButtonDonwloadCsv;
	
		DataSet m_dataSet;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// @(^o^)@ XML ファイル読み込み
			m_dataSet = AppLib.CreateDataSet();

			string sUrl = Request.QueryString["url"];
			if ( sUrl != null ) {
				LabelTargetURL.Text = Server.HtmlEncode(sUrl);
				string sPath = this.Context.Server.MapPath(AppLib.Url2XmlPath(sUrl));
				// A path that resolves outside logdata is not read, and the table stays empty.
				if ( IsInsideFolder(sPath, this.Context.Server.MapPath("logdata")) ) {
					string sDir = (new FileInfo(sPath)).DirectoryName;
					DirectoryInfo di = new DirectoryInfo(sDir);
					di.Create();
					// Write.aspx must not rewrite this file while it is read
					lock ( AppLib.LogFileLock ) {
						try {
							m_dataSet.ReadXml(sPath, XmlReadMode.InferSchema);
						}
						catch ( FileNotFoundException ) {
							// XML ファイルが見つからなかっただけだから、
							// 一回もアクセスされた事がない場合として処理する
						}
					}
				}
			}

			if ( !IsPostBack ) {
				// @(^o^)@ ログデータ配列を作る
				DataGridLog.DataSource = m_dataSet.Tables[0];
				DataGridLog.DataBind();
			}
		}

		// @(^o^)@ sPath が sBase フォルダの内側にあるかどうか
		private static bool IsInsideFolder(string sPath, string sBase)
		{
			string sFull = Path.GetFullPath(sPath);
			string sRoot = Path.GetFullPath(sBase).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// The appended separator keeps "...\logdataX\a.xml" from matching a base of
			// "...\logdata". The strict length test rejects the folder itself, and case is
			// ignored.
			return sFull.Length > sRoot.Length && String.Compare(sFull, 0, sRoot, 0, sRoot.Length, true) == 0;
		}

		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN : この呼び出しは ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.ButtonDonwloadCsv.Click += new System.EventHandler(this.ButtonDonwloadCsv_Click);
			this.DataGridLog.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.DataGridLog_SortCommand);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		// @(^o^)@ データグリッドのヘッダ部が押されたときの反応
		private void DataGridLog_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			DataView dataView = new DataView(m_dataSet.Tables[0]);
			dataView.Sort = e.SortExpression;
			string sKey = e.SortExpression;
			string sIsAsc = (string)ViewState[sKey];

			// The first click on a column gives ASC and later clicks alternate. For example,
			// "AccessTime" with nothing stored sorts "AccessTime ASC" and stores ASC for the next
			// click.
			sIsAsc = (sIsAsc == null || sIsAsc == "DESC") ? "ASC" : "DESC";
			ViewState[sKey] = sIsAsc;
			dataView.Sort += " " + sIsAsc;
			DataGridLog.DataSource = dataView;
			DataGridLog.DataBind();
		}

		private void ButtonDonwloadCsv_Click(object sender, System.EventArgs e)
		{
			Encoding enc = Encoding.GetEncoding("Shift-JIS");    // エンコーディングは何でもいいものに変更可能
			string fileName = "tAccessLogSystem.csv";
			Response.AddHeader("Content-Disposition", "attachment;filename=" + fileName);
			Response.ContentType = "application/octet-stream";

			DataTable dataTable = m_dataSet.Tables[0];
			string[] asCvsRow = DataSetFunction.GetCsvFromDatTable(dataTable);
			foreach( string sRowText in asCvsRow ) {
				Response.BinaryWrite(enc.GetBytes( sRowText + "\r\n" ));
			}
			// Ends the response so the page's HTML is not appended after the CSV rows.
			Response.End();
		}
	}
}
