using System;
using System.Data;
using System.Net;

namespace tAccessLogSystem
{
	public class Write : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			if ( !IsPostBack ) {
				string sRefer = Request.ServerVariables["HTTP_REFERER"];
				if ( sRefer != null ) {
					string sRemote = Request.ServerVariables["REMOTE_HOST"];
					string sVisitorReferer = Request.QueryString["refer"];
					string sHttpUserAgent = Request.ServerVariables["HTTP_USER_AGENT"];

					// @(^o^)@ refer から XML 名を作り、必要ならディレクトリを作成する
					string sPath = this.Context.Server.MapPath(AppLib.Url2XmlPath(sRefer));
					if ( !IsInsideFolder(sPath, this.Context.Server.MapPath("logdata")) ) {
						return;
					}
					string sDir = (new System.IO.FileInfo(sPath)).DirectoryName;
					System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(sDir);
					di.Create();
				
					// Another request must not read or rewrite this file before this one has written it back
					lock ( AppLib.LogFileLock ) {
						// @(^o^)@ XML ファイル読み込み
						DataSet dataSet = AppLib.CreateDataSet();
						try {
							dataSet.ReadXml(sPath, XmlReadMode.InferSchema);
						}
						catch ( System.IO.FileNotFoundException ) {
							// XML ファイルが見つからなかっただけだから、
							// 一回もアクセスされた事がない場合として処理する
						}
				
						// @(^o^)@ remote reverse dns
						try {
							IPHostEntry ipHostEntry = Dns.GetHostByAddress( sRemote );
							sRemote = sRemote + " (" + ipHostEntry.HostName + ")";
						}
						catch ( System.Exception ) {
							// @(^o^)@ このエラーに対してはなにもしない
						}

						// @(^o^)@ 追加
						DataTable dataTable = dataSet.Tables[0];
						DataRow newRow = dataTable.NewRow();
						newRow["AccessTime"] = System.DateTime.Now;
						newRow["REMOTE_HOST"] = sRemote;
						newRow["HTTP_USER_AGENT"] = sHttpUserAgent; 
						newRow["HTTP_REFERER"] = sVisitorReferer;
						dataTable.Rows.InsertAt(newRow,0);

						// Ｌｉｍｉｔ

						while( dataTable.Rows.Count > 5000 ) {
							dataTable.Rows.RemoveAt(5000);
						}

						// @(^o^)@ XML ファイルへの書き出し

						dataSet.WriteXml(sPath, XmlWriteMode.WriteSchema);
					}
				}
			}
		}

		// @(^o^)@ sPath が sBase フォルダの内側にあるかどうか
		private static bool IsInsideFolder(string sPath, string sBase)
		{
			string sFull = System.IO.Path.GetFullPath(sPath);
			string sRoot = System.IO.Path.GetFullPath(sBase).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
