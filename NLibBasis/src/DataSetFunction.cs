using System;
using System.Data;
using System.Text;

namespace NLibBasis
{
	/// <summary>
	/// DataSetに関する変換機能を提供します。
	/// </summary>
	public class DataSetFunction
	{
		/// <summary>
		/// 一行分の文字列をCsv形式の文字列に変換する
		/// </summary>
		/// <param name="texts">一行の文字列群</param>
		/// <returns>Csv形式の１行文字列</returns>
		static private string Texts2Csv( string [] texts )
		{
			StringBuilder sb = new StringBuilder() ;

			foreach( string text in texts )
			{
				// Doubling each quote is what makes a changed string signal that the field held a
				// quote, so the check below needs no separate search for quotes.
				string t = text.Replace( "\"", "\"\"" ) ;

				// 文字列内に「,」か「"」が入っていた場合
				if( (t != text) || (text.IndexOf(",") >= 0) )
				{
					// 文字列全体を「"」で括る
					t = "\"" + t + "\"" ;
				}

				sb.Append( t ) ;
				sb.Append( "," ) ;
			}
			// The comma after the last field goes, so a line for three fields reads "a,b,c" and
			// an empty texts array gives an empty line.
			if( sb.Length > 0 )
			{
				sb.Length -= 1 ;
			}
			return sb.ToString() ;
		}

		/// <summary>
		/// DataTableからcsv形式に変換した文字列を取得する
		/// </summary>
		/// <param name="dataTable">対象のDataTable</param>
		/// <returns>csv形式の文字列配列</returns>
		static public string [] GetCsvFromDatTable( DataTable dataTable )
		{
			// Slot zero is the caption line, so data row n goes to slot n + 1.
			string [] retStrings = new string [ 1 + dataTable.Rows.Count ] ;
			int colums = dataTable.Columns.Count ;
			string [] row = new string [colums] ;

			// デーブルに列のキャプションを行の配列に加える
			for( int i = 0 ; i < colums ; ++ i )
			{
				DataColumn dc= dataTable.Columns[i] ;
				row[i] = dc.Caption ;
			}

			// 列キャプションのCsvを返却する文字列配列１行目に入れる
			retStrings[0] = Texts2Csv( row ) ;


			// 返却する文字列配列の２行目以降に
			// DataTableの中身のデータをCSV化する
			for( int rowcount = 0 ; rowcount < dataTable.Rows.Count ; ++ rowcount )
			{
				DataRow dr = dataTable.Rows[rowcount] ;

				string [] texts = new string[ colums ] ;

				for( int col = 0 ; col < colums ; ++ col )
				{
					// DBNull converts to an empty string, so a null cell and an empty cell look
					// the same in the output.
					texts[col] = dr[col].ToString() ;
				}

				retStrings[ rowcount + 1 ] = Texts2Csv( texts ) ;
			}
			return retStrings ;
		}
	}

}
