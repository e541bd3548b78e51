/*
 * Lists every file under a folder, breadth first, as paths relative to that folder. A queue holds
 * relative folder prefixes; each dequeued prefix adds its files to the result and queues its
 * subfolders, so deep trees add no stack frames.
 */
using System;
using System.IO;

namespace NLibBasis
{
	/// <summary>
	/// 指定したフォルダのサブフォルダを含めたファイル一覧を取得することができます。
	/// </summary>
	public class FilePathFunction
	{
		/// <summary>
		/// 指定したフォルダのサブフォルダを含めたファイル一覧を取得する
		/// </summary>
		/// <param name="targetFolder">対象のフォルダパス</param>
		/// <returns>文字列配列形式で返却します</returns>
		/// <remarks>
		/// 再帰コードでは、ファイル数やフォルダー数が大きいと、
		/// スタックオーバーフローのリスクを負うため、各順番処理としACEコードにて動作する。
		/// </remarks>
		static public string[] GetSubFolderFileList( string	targetFolder )
		{
			System.Collections.ArrayList retArrayList = new System.Collections.ArrayList();
			System.Collections.Queue subFolderQueue = new System.Collections.Queue();

			// The empty prefix stands for targetFolder itself.
			subFolderQueue.Enqueue( "" );

			while( 0 < subFolderQueue.Count )
			{
				// A failing folder is skipped and the loop goes on, so a missing targetFolder
				// yields an empty array.
				try
				{
					string topFolderName = ((string)subFolderQueue.Dequeue());
					// Prefixes end in a backslash, so targetFolder must end with one too: C:\d\
					// plus sub\ gives C:\d\sub\.
					string targetTop = targetFolder + topFolderName;
					foreach( string fileName in System.IO.Directory.GetFiles( targetTop ) )
					{
						retArrayList.Add( topFolderName + System.IO.Path.GetFileName( fileName ) );
					}
					foreach( string folderName in System.IO.Directory.GetDirectories( targetTop ) )
					{

						subFolderQueue.Enqueue( topFolderName + System.IO.Path.GetFileName( folderName ) + "\\" );
					}
				}
				catch( System.Exception )
				{
					// パスが存在しない場合などは無効とする
				}
			}
			{
				string[] retArray = new string[retArrayList.Count];
				for( int i=0;i<retArray.Length;++i)
				{
					retArray[i]=(string)retArrayList[i];
				}
				return retArray;
			}
		}
	}
}
