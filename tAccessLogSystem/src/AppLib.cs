/*
 * Turns a page URL into a relative XML file path under logdata, and defines the one DataSet layout
 * (a Log table of four columns) that the log pages fill from those files and write back to them.
 * Url2XmlPath relies on TrimEndString to strip default page names and a trailing slash.
 * CreateDataSet builds its columns from ColumnDefineTable in table order.
 */
using System;
using System.Web;
using System.Data;

namespace tAccessLogSystem {
    public class AppLib {
        public AppLib() {
        }
        // @(^o^)@ 対象文字列 sSource の末尾にある指定文字列 sReplace を削除する
        // 削除対象は文字列の末尾に一致する場合に限る。
        // 引数
        //     sSource : 対象文字列。書き換えられない事
        //     sReplace : 末尾から削除したい文字列
        // 戻り値
        //     削除後の文字列
        public static string TrimEndString(string sSource, string sReplace) {
            // This is negative when sReplace is longer than sSource, and sSource then comes back
            // unchanged. For example, "a/index.htm" with "index.htm" gives 11-9=2; Substring(2)
            // matches, so "a/" is returned. The match is ordinal and case-sensitive.
            int iNewLength = sSource.Length - sReplace.Length;
            if (iNewLength >= 0) {
                string sCutTail = sSource.Substring(iNewLength);
                if (sCutTail == sReplace) {
                    return sSource.Substring(0,iNewLength);
                }
            }
            // sCutTail が sReplace のパターンにぶつかることは無かった
            return sSource;
        }

        // @(^o^)@ http 形式の URL を XML ファイルの相対パスに変換する
        public static string Url2XmlPath(string sUrl) {
            string sNewUrl = sUrl;
            // A null char array trims whitespace, and the lower-casing that follows makes URLs
            // differing only in case share one file.
            sNewUrl = sNewUrl.TrimStart((char[])null);
            sNewUrl = sNewUrl.TrimEnd((char[])null);
            sNewUrl = sNewUrl.ToLower();

            sNewUrl = TrimEndString(sNewUrl, "index.htm");
            sNewUrl = TrimEndString(sNewUrl, "index.html");
            sNewUrl = TrimEndString(sNewUrl, "default.asp");
            // Only one trailing slash is removed here, and it is removed before the scheme is
            // stripped.
            sNewUrl = TrimEndString(sNewUrl, "/");
                
            sNewUrl = sNewUrl.Replace("https://","");
            sNewUrl = sNewUrl.Replace("http://","");
            sNewUrl = sNewUrl.Replace("/","\\");
            // A port, a query string or the like leaves characters that no file name may hold
            foreach (char c in ":*?\"<>|") {
                sNewUrl = sNewUrl.Replace(c, '_');
            }
            sNewUrl += ".xml";
                
            sNewUrl = "logdata\\" + sNewUrl;
            return sNewUrl;
        }

        // Write.aspx and WebForm1.aspx hold this while they read or rewrite a log's XML file
        public static readonly object LogFileLock = new object();

        private class ColumnDefine {
            public string m_ColumnName = null;
            public string m_DataType = null;
            public string m_Caption = null;
            public ColumnDefine(string columnName, string dataType, string caption) {
                m_ColumnName = columnName;
                m_DataType = dataType;
                m_Caption = caption;
            }
        }
        private static ColumnDefine[] ColumnDefineTable = {
            new ColumnDefine("REMOTE_HOST", "System.String"  , "REMOTE_HOST"),
            new ColumnDefine("HTTP_USER_AGENT", "System.String"  , "HTTP_USER_AGENT"),
            new ColumnDefine("HTTP_REFERER","System.String", "HTTP_REFERER"),
            new ColumnDefine("AccessTime"  ,"System.DateTime", "AccessTime"),
        };

        // @(^o^)@ 本クラスで使用する DataSet の構造を一つだけ定義しておく
        public static DataSet CreateDataSet() {
            DataTable table = new DataTable("Log");
            
            foreach (ColumnDefine def in ColumnDefineTable) {
                DataColumn column;

                column = new DataColumn();
                column.ColumnName = def.m_ColumnName;
                // Type.GetType resolves these core type names without an assembly qualifier.
                column.DataType = System.Type.GetType(def.m_DataType);
                column.Caption = def.m_Caption;
                table.Columns.Add(column);
            }

            // WriteXml uses the DataSet and table names as XML element names in the files it
            // writes.
            DataSet dataSet = new DataSet("LogDataSet");
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }
}
