/*
 * Provides static file helpers: a parallel line counter, a detector for the line break sequence a
 * text file uses, lazy line enumeration over readers, shell type and display name lookups, and
 * copy, move, delete and Recycle Bin operations. Copy and Move share one flow. String options are
 * parsed into the enums and the sequence suffix format is normalised. A missing destination folder
 * is then created, and the exists-behaviour picks or checks the final name. An overwritten target
 * is first renamed to a backup, which is deleted on success or restored on failure. File system
 * calls are wrapped in delegates passed to Standard.Retry; each delegate returns false on failure
 * and stores the caught exception in a local shared by the error messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Library.IO
{
	/// <summary>
	/// ファイルクラスの定義
	/// </summary>
	public class File : Base
	{
		/// <summary>
		/// Describes one byte range that a single task scans in NumberOfLines. Start is its offset,
		/// Size its length, LineCount the LF bytes found in it, and LastByte the final byte read.
		/// Only the last range's LastByte is used, to decide whether an unterminated final line
		/// must be counted.
		/// </summary>
		private class FileAreaInfo
		{
			public long Start { get; set; }

			public long Size { get; set; }

			public byte LastByte { get; set; }

			public int LineCount { get; set; }

		}

		/// <summary>
		/// 処理結果情報
		/// </summary>
		public class Result
		{
			/// <summary>
			/// コピーまたは移動先ファイル名を外部に公開
			/// </summary>
			public string DestinationFileName { get; }

			/// <summary>
			/// メッセージを外部に公開
			/// </summary>
			public string Message { get; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public Result( string destinationFileName , string message )
			{
				this.DestinationFileName = destinationFileName;
				this.Message = message;
			}

		}

		/// <summary>
		/// コピー先ファイル既存時の挙動
		/// </summary>
		public enum BehaviorWhenFileExists : int
		{
			/// <summary>
			/// 連番を付与
			/// </summary>
			SeqNo = 0,

			/// <summary>
			/// 上書き
			/// </summary>
			Overwrite = 1,

			/// <summary>
			/// なにもしない
			/// </summary>
			DoNothing = 2,

			/// <summary>
			/// 例外
			/// </summary>
			Error = 3,

		}

		/// <summary>
		/// コピー先タイプ
		/// </summary>
		public enum DestinationType : int
		{
			/// <summary>
			/// ファイルのパスとしてコピー先を扱います。
			/// </summary>
			File = 0,

			/// <summary>
			/// フォルダーのパスとしてコピー先を扱います。ファイルにコピーするのではなく、フォルダーの中にコピーします。
			/// </summary>
			Folder = 1,

		}

		/// <summary>
		/// 移動方式
		/// </summary>
		public enum MoveMethod : int
		{
			/// <summary>
			/// ファイルを移動します。
			/// </summary>
			Move = 0,

			/// <summary>
			/// ファイルをコピーしてから元ファイルを削除することで移動します。
			/// </summary>
			CopyDelete = 1,

		}

		// フッダ定義部 ---------->

		/// <summary>
		/// (ファイル分割コピー・移動用)最大タイムアウト時間(ミリ秒)。
		/// </summary>
		private static readonly int MAX_TIMEOUT = 3000;

		/// <summary>
		/// 既存ファイルの退避方法で使用する、連番の接尾辞のデフォルトの書式文字列
		/// </summary>
		private static readonly string DefaultSequenceNoSuffixFormatWhenFileExists = " ({1})";

		/// <summary>
		/// 連番の接尾辞に対する全角スペース変換用の正規表現オブジェクト
		/// </summary>
		private static readonly Regex mReBrace = new Regex(@"\{\d*([^\}]*)\}");

		// フッダ定義部 <----------

	#region "  行数を取得  "

		/// <summary>
		/// 行数を取得する
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <param name="threadCount">スレッド数</param>
		/// <param name="bufferSize">バッファーサイズ[KB]</param>
		/// <returns>数を取得した行</returns>
		public static int NumberOfLines( string fileName , int threadCount = 4 , int bufferSize = 4 )
		{
			// Counts lines by splitting the file into threadCount contiguous byte ranges, scanning
			// each on its own task for LF (0x0a) bytes, and summing the counts. A thread count or
			// buffer size below 1 is raised to 1, and bufferSize is in kilobytes. Only 0x0a is
			// tested, so a CR alone does not end a line here.
			if ( threadCount < 1 ) { threadCount = 1; }
			if ( bufferSize < 1 ) { bufferSize = 1; }

			var info = new FileInfo( fileName );
			var fileSize = info.Length;
			// The +1 makes the ranges cover the whole file even when the division rounds down, at
			// the cost of overshooting. Example: a 10-byte file with 4 threads gives areaSize 3,
			// ranges start at 0, 3, 6 and 9, and totalSize reaches 12.
			var areaSize = fileSize / threadCount + 1;
			bufferSize *= 1024;
			long totalSize = 0;
			var areaInfo = new List<FileAreaInfo>();
			long start = 0;
			// An empty file creates no ranges, so no task runs and the result is 0. A tiny file
			// can yield fewer ranges than threadCount: 2 bytes with 4 threads gives areaSize 1 and
			// just two ranges.
			while ( start < fileSize )
			{
				var inf = new FileAreaInfo
				{
					Start = start,
					Size = areaSize,
					LastByte = 0,
					LineCount = 0,
				};
				areaInfo.Add( inf );
				totalSize += areaSize;
				start += areaSize;
			}
			// Adjusts the last range so the sizes add up to exactly fileSize. In the 10-byte
			// example the last Size becomes 3 + (10 - 12) = 1, covering only byte 9.
			if ( fileSize != totalSize )
			{
				areaInfo[areaInfo.Count - 1].Size += fileSize - totalSize;
			}

			var exceptions = new List<Exception>();
			var tasks = new List<Task>();
			foreach ( var item in areaInfo )
			{
				// Each task opens its own FileStream with FileShare.Read, so the tasks seek and
				// read without sharing a stream position. Each task writes only to its own
				// FileAreaInfo, so the counts need no lock.
				tasks.Add( Task.Run( () =>
				{
					try
					{
						item.LineCount = 0;
						var data = new byte[bufferSize];
						using ( var fs = new FileStream( fileName , FileMode.Open , FileAccess.Read , FileShare.Read ) )
						{
							fs.Seek( item.Start , SeekOrigin.Begin );
							var areaCount = item.Size;
							while ( areaCount > 0 )
							{
								// The request is capped at the bytes left in this range, so a byte
								// at a range boundary is counted by exactly one task.
								var readBytes = fs.Read( data , 0 , (int)Math.Min( bufferSize , areaCount ) );
								for ( int i = 0 ; i < readBytes ; i++ )
								{
									if ( data[i] == 0x0a )
									{
										item.LineCount++;
									}
								}
								// Overwritten on every chunk, so after the loop it holds the final
								// byte of the range.
								item.LastByte = readBytes > 0 ? data[readBytes - 1] : (byte)0;
								areaCount -= readBytes;
							}
						}
					}
					catch ( Exception ex )
					{
						// The list is shared by all tasks, hence the lock. Exceptions are
						// collected rather than thrown, so every task finishes before one is
						// reported.
						lock ( exceptions )
						{
							exceptions.Add( ex );
						}
					}
				} ) );
			}

			Task.WhenAll( tasks ).Wait();
			// Only the first collected exception is rethrown; the others are dropped.
			if ( exceptions.Count > 0 ) { throw exceptions[0]; }

			int rtn = 0;
			byte prevByte = 0;
			// After the loop prevByte is the LastByte of the last range, which is the file's final
			// byte.
			foreach ( var item in areaInfo )
			{
				rtn += item.LineCount;
				prevByte = item.LastByte;
			}
			// A non-empty file whose last byte is not LF ends with an unterminated line, which
			// adds one. Example: "a\nb" holds one LF and yields 2, and "a\nb\n" also yields 2.
			if ( fileSize > 0 && prevByte != 0x0a )
			{
				rtn++;
			}

			return rtn;
		}

	#endregion

	#region "  改行コード判定  "

		/// <summary>
		/// 改行コード判定
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <param name="bufferSize">バッファーサイズ[KB]</param>
		public static string DetectLineFeedCode( string fileName , int bufferSize = 4 )
		{
			// Returns the break sequence found at the first line break: "\r\n", "\n\r", "\r" or
			// "\n". It returns an empty string when no CR or LF byte is seen. The encoding is
			// inferred from a byte order mark, and only one byte of each code unit is examined.
			if ( bufferSize < 1 ) { bufferSize = 1; }
			bufferSize *= 1024;

			var buf = new byte[bufferSize];
			var bom = new byte[4];
			var charLfcode = new Dictionary<byte , char>()
			{
				{ 0x0d, '\r' },		// CR
				{ 0x0a, '\n' },		// LF
			};
			StringBuilder rtn = new StringBuilder();
			byte prevLineFeedCode = 0x00;
			using ( var fileStream = new FileStream( fileName , FileMode.Open , FileAccess.Read , FileShare.Read ) )
			{
				// BOM判定
				int readSize = fileStream.Read( bom , 0 , bom.Length );
				// offset1 is the index, within each code unit, of the byte that carries CR or LF,
				// and offset2 is the unit width used as the loop stride. Example: UTF-16
				// big-endian stores LF as 00 0A, so offset1 is 1 and the stride is 2.
				int offset1 = -1;
				int offset2 = -1;
				// The UTF-32 little-endian mark FF FE 00 00 is tested before the 2-byte FF FE
				// check below. Otherwise that file would be taken for UTF-16 little-endian.
				if ( 3 < readSize )
				{
					// 4Byte文字
					if ( bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0x00 && bom[3] == 0x00 )
					{
						// UTF-32
						offset1 = 0;
						// The four mark bytes were already consumed by the read above, so the
						// stream needs no seek in the UTF-32 cases.
						offset2 = 4;
					}
					else if ( bom[0] == 0x00 && bom[1] == 0x00 && bom[2] == 0xfe && bom[3] == 0xff )
					{
						// UTF-32
						offset1 = 3;
						offset2 = 4;
					}
				}
				if ( offset1 < 0 && 2 < readSize )
				{
					// 3Byte文字
					if ( bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
					{
						// UTF-8-C
						offset1 = 0;
						offset2 = 1;
						// Skips the 3-byte UTF-8 mark, because the 4-byte read left the stream one
						// byte past it.
						fileStream.Seek( 3 , SeekOrigin.Begin );
					}
				}
				if ( offset1 < 0 && 1 < readSize )
				{
					// 2Byte文字
					if ( bom[0] == 0xff && bom[1] == 0xfe )
					{
						//UTF-16
						offset1 = 0;
						offset2 = 2;
						// Skips the 2-byte mark. The stride of 2 or 4 stays aligned because the
						// buffer is a multiple of 1024 bytes, so every chunk starts on a code unit
						// boundary.
						fileStream.Seek( 2 , SeekOrigin.Begin );
					}
					else if ( bom[0] == 0xfe && bom[1] == 0xff )
					{
						// UTF-16
						offset1 = 1;
						offset2 = 2;
						fileStream.Seek( 2 , SeekOrigin.Begin );
					}
				}
				// Without a recognised mark the file is scanned byte by byte from the start, which
				// fits single-byte text and UTF-8 without a mark.
				if ( offset1 < 0 )
				{
					offset1 = 0;
					offset2 = 1;
					fileStream.Seek( 0 , SeekOrigin.Begin );
				}

				// sw_exit lets a break from the inner for loop also end the outer read loop once
				// the answer is known. Otherwise reading stops at end of file.
				bool sw_exit = false;
				while ( !sw_exit )
				{
					readSize = fileStream.Read( buf , 0 , buf.Length );
					if ( readSize == 0 )
					{
						break;
					}

					// offset1 is reapplied at the start of each chunk, which is correct only
					// because chunks begin on code unit boundaries.
					for ( int i = offset1 ; i < readSize ; i += offset2 )
					{
						// prevLineFeedCode starts as 0x00, which is not a key; once set, it keeps
						// the first break byte. Example: "a\r\nb" appends '\r' at the CR. At the
						// LF the previous code differs, so '\n' is appended and the result is
						// "\r\n". "a\n\nb" stops at the second LF without appending anything and
						// returns "\n".
						if ( charLfcode.ContainsKey( buf[i] ) )
						{
							// 改行コードの場合
							if ( charLfcode.ContainsKey( prevLineFeedCode ) )
							{
								// 2連続改行コードなら、改行コードの種類を使い切っているので、ループ処理から抜ける
								if ( prevLineFeedCode != buf[i] )
								{
									rtn.Append( charLfcode[buf[i]] );
								}
								// Any second consecutive break byte ends the scan, whether or not
								// it was appended.
								sw_exit = true;
								break;
							}
							else
							{
								// This is the first break byte seen. It is kept so that the next
								// unit decides between a one-byte and a two-byte sequence.
								rtn.Append( charLfcode[buf[i]] );
								prevLineFeedCode = buf[i];
							}
						}
						else
						{
							// 改行コード以外の場合
							if ( charLfcode.ContainsKey( prevLineFeedCode ) )
							{
								// 前回改行コードで、ANSIならループ処理から抜ける
								sw_exit = true;
								// A non-break byte right after a single break byte means the
								// sequence is that one byte, so "a\nb" returns "\n". Non-break
								// bytes before any break are skipped.
								break;
							}
						}
					}
				}
			}
			return rtn.ToString();
		}

	#endregion

	#region "  列挙処理を巡回する  "

		/// <summary>
		/// 列挙処理を巡回する
		/// </summary>
		/// <param name="reader">TextReader オブジェクト</param>
		/// <returns>文字列</returns>
		public static IEnumerable<string> Iterate( TextReader reader )
		{
			// Yields lines lazily until ReadLine returns null, and nothing is read before
			// enumeration starts. The reader must therefore stay open until the caller finishes
			// iterating, and disposing it is up to the caller.
			string line;
			while ( ( line = reader.ReadLine() ) != null )
			{
				yield return line;
			}
		}

		/// <summary>
		/// 列挙処理を巡回する
		/// </summary>
		/// <param name="reader">StreamReader オブジェクト</param>
		/// <returns>文字列</returns>
		public static IEnumerable<string> Iterate( StreamReader reader )
		{
			// A StreamReader argument binds to this overload rather than the TextReader one. It
			// stops on EndOfStream instead of on a null line and reads lazily in the same way.
			while ( !reader.EndOfStream )
			{
				yield return reader.ReadLine();
			}
		}

	#endregion

	#region "  ファイルの種類(拡張子から推測した背景のプログラム)を取得  "

		/// <summary>
		/// ファイルの種類(拡張子から推測した背景のプログラム)を取得
		/// </summary>
		public static string GetTypeName( string fileName )
		{
			// Asks the Windows shell for the file's type description through SHGFI_TYPENAME and
			// returns szTypeName. Both string fields get fixed-length, NUL-filled values before
			// the struct is passed by reference.
			var info = new SHFILEINFO();
			info.szDisplayName = new string( '\0' , 260 );
			info.szTypeName = new string( '\0' , 80 );

			SHGFI flags = SHGFI.SHGFI_TYPENAME;

			IntPtr rtn = SHGetFileInfo( fileName , 0 , ref info , (uint)Marshal.SizeOf( info ) , flags );
			// Any return value other than 1 is treated as failure and raised as an exception
			// naming the file.
			if ( rtn.ToInt64() != 1 )
			{
				throw new Exception( @"Windows API SHGetFileInfo でエラーが発生しました。指定されたファイルが存在しない。指定されたファイルに対するアクセス権が無い。などが考えられます。 " + fileName );
			}

			return info.szTypeName;
		}

	#endregion

	#region "  ファイルの表示名を取得  "

		/// <summary>
		/// ファイルの表示名を取得
		/// </summary>
		public static string GetDisplayName( string fileName )
		{
			// Uses the same call pattern as GetTypeName with SHGFI_DISPLAYNAME and returns
			// szDisplayName instead.
			var info = new SHFILEINFO();
			info.szDisplayName = new string( '\0' , 260 );
			info.szTypeName = new string( '\0' , 80 );

			SHGFI flags = SHGFI.SHGFI_DISPLAYNAME;

			IntPtr rtn = SHGetFileInfo( fileName , 0 , ref info , (uint)Marshal.SizeOf( info ) , flags );
			if ( rtn.ToInt64() != 1 )
			{
				throw new Exception( @"Windows API SHGetFileInfo でエラーが発生しました。指定されたファイルが存在しない。指定されたファイルに対するアクセス権が無い。などが考えられます。 " + fileName );
			}

			return info.szDisplayName;
		}

	#endregion

	#region "  ファイルをコピー  "

		/// <summary>
		/// ファイルをコピーする
		/// </summary>
		/// <param name="sourceFileName">コピー元ファイル名</param>
		/// <param name="destinationFileName">コピー先ファイル名またはフォルダー名</param>
		/// <param name="behaviorWhenFileExists">コピー先ファイル既存時の挙動</param>
		/// <param name="destinationType">コピー先タイプ</param>
		/// <param name="sequenceNoSuffixFormatWhenFileExists">連番の接尾辞書式</param>
		/// <returns>結果情報</returns>
		public static Result Copy( string sourceFileName , 
			string destinationFileName , 
			string behaviorWhenFileExists ,
			string destinationType ,
			string sequenceNoSuffixFormatWhenFileExists = null )
		{
			// Text front end for the enum overload. Option names are matched case-insensitively,
			// an empty string selects the default (SeqNo, File), and any other value throws. The
			// strings must not be null, because ToLower is called on them.
			var wkBehaviorWhenFileExists = BehaviorWhenFileExists.SeqNo;
			var wkDestinationType = DestinationType.File;

			switch ( behaviorWhenFileExists.ToLower() )
			{
				case "seqno":
				case "":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.SeqNo;
					break;
				case "overwrite":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.Overwrite;
					break;
				case "donothing":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.DoNothing;
					break;
				case "error":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.Error;
					break;
				default:
					throw new Exception( @"「移動先ファイル既存時の挙動」に使用できない値が指定されています。 " + behaviorWhenFileExists );
			}
			switch ( destinationType.ToLower() )
			{
				case "file":
				case "":
					wkDestinationType = DestinationType.File;
					break;
				case "folder":
					wkDestinationType = DestinationType.Folder;
					break;
				default:
					throw new Exception( @"「移動先タイプ」に使用できない値が指定されています。 " + destinationType );
			}

			return File.Copy( sourceFileName , destinationFileName , wkBehaviorWhenFileExists , wkDestinationType , sequenceNoSuffixFormatWhenFileExists );
		}

		/// <summary>
		/// ファイルをコピーする
		/// </summary>
		/// <param name="sourceFileName">コピー元ファイル名</param>
		/// <param name="destinationFileName">コピー先ファイル名またはフォルダー名</param>
		/// <param name="behaviorWhenFileExists">コピー先ファイル既存時の挙動</param>
		/// <param name="destinationType">コピー先タイプ</param>
		/// <param name="sequenceNoSuffixFormatWhenFileExists">連番の接尾辞書式</param>
		/// <returns>結果情報</returns>
		public static Result Copy( string sourceFileName , 
			string destinationFileName , 
			BehaviorWhenFileExists behaviorWhenFileExists = BehaviorWhenFileExists.SeqNo , 
			DestinationType destinationType = DestinationType.File , 
			string sequenceNoSuffixFormatWhenFileExists = null )
		{
			// Copies the source and returns the destination name actually used, with a message,
			// choosing that name from behaviorWhenFileExists. In Overwrite mode the existing
			// target is renamed to a backup first, so the finally block can roll back a failed
			// copy. exception is shared by every retry delegate and holds the last caught error
			// for the messages.
			Exception exception = null;
			var overwriteMode = false;
			var destinationBackupFileName = @"";

			// Enum.IsDefined rejects integers cast to the enum that have no named member, such as
			// (BehaviorWhenFileExists)7.
			if ( !Enum.IsDefined( typeof( BehaviorWhenFileExists ) , behaviorWhenFileExists ) )
			{
				throw new Exception( $"「コピー先ファイル既存時の挙動」に使用できない値が指定されています。 {behaviorWhenFileExists}" );
			}
			if ( !Enum.IsDefined( typeof( DestinationType ) , destinationType ) )
			{
				throw new Exception( $"「コピー先タイプ」に使用できない値が指定されています。 {destinationType}" );
			}
			if ( string.IsNullOrEmpty( sequenceNoSuffixFormatWhenFileExists ) )
			{
				sequenceNoSuffixFormatWhenFileExists = DefaultSequenceNoSuffixFormatWhenFileExists;
			}
			else
			{
				// Rewrites every brace placeholder so that its index becomes 1, the sequence
				// number argument, and keeps whatever follows the digits, such as a format spec.
				// Example: "_{0:000}" and "_{:000}" both become "_{1:000}".
				sequenceNoSuffixFormatWhenFileExists = mReBrace.Replace( sequenceNoSuffixFormatWhenFileExists , delegate ( Match m )
				{
					return @"{1" + m.Groups[1].Value + "}";
				} );
			}
			// A format with no placeholder gets the default " ({1})" appended, so "_copy" becomes
			// "_copy ({1})" and the number still appears.
			if ( !mReBrace.IsMatch( sequenceNoSuffixFormatWhenFileExists ) )
			{
				sequenceNoSuffixFormatWhenFileExists += DefaultSequenceNoSuffixFormatWhenFileExists;
			}

			// コピー元ファイル名が空文字列の場合は、コピー処理を行わない
			if ( sourceFileName.Length == 0 )
			{
				// An empty source name is not an error: nothing is copied, and the result carries
				// an empty destination.
				return new Result( "" , $"コピー元ファイル名が空文字列だった為、ファイルコピーは行いません。" );
			}

			// コピー元ファイルの存在チェック
			if ( !System.IO.File.Exists( sourceFileName ) )
			{
				throw new Exception( $"コピー元ファイルが存在しません。 " + sourceFileName );
			}

			// コピー先がフォルダーの場合は、フォルダーにファイル名を結合する
			if ( destinationType == DestinationType.Folder )
			{
				// With DestinationType.Folder the source file name is appended, so "out" and
				// "a.pdf" give "out\a.pdf".
				destinationFileName = Path.Combine( destinationFileName , System.IO.Path.GetFileName( sourceFileName ) );
			}

			// コピー先の親フォルダーの存在チェック
			var destinationFolderName = System.IO.Path.GetDirectoryName( destinationFileName );
			// A bare file name has an empty directory part. In that case no folder is created, and
			// the path stays relative to the current directory.
			if ( destinationFolderName.Length > 0 )
			{
				if ( !System.IO.Directory.Exists( destinationFolderName ) )
				{
					// The delegate returns true on success. When Retry reports false, the
					// exception thrown includes the type and message of the last caught error.
					if ( !Standard.Retry( delegate
					{ /* 排他ロック等でリトライ検討 */
						try
						{
							System.IO.Directory.CreateDirectory( destinationFolderName );
						}
						catch ( Exception ex1 )
						{
							exception = ex1;
							return false;
						}
						return true;
					} ) )
					{
						throw new Exception( $"コピー先フォルダーの作成に失敗しました。 {destinationFolderName} ({exception?.GetType().FullName}: {exception?.Message})" );
					}
				}
			}

			// コピー先ファイル既存時の挙動
			switch ( behaviorWhenFileExists )
			{
				case BehaviorWhenFileExists.SeqNo:
					// SeqNo tries the requested name first, then numbered names until one does not
					// exist. With the default suffix the pattern is "{0} ({1}){2}". If "dir\a.pdf"
					// exists, the next candidates are "dir\a (1).pdf", then "dir\a (2).pdf".
					var wkDestinationFileNoBase = System.IO.Path.GetFileNameWithoutExtension( destinationFileName );
					var wkDestinationFileExtension = System.IO.Path.GetExtension( destinationFileName );
					var wkDestinationFileName = @"";

					wkDestinationFileNoBase = Path.Combine( destinationFolderName , wkDestinationFileNoBase );

					var wkSequenceNoSuffixFormatWhenFileExists = "{0}" + sequenceNoSuffixFormatWhenFileExists + "{2}";
					var fileNoSw = false;
					// The delay task acts as a time limit. Once MAX_TIMEOUT (3000 ms) has passed,
					// the search stops and the exception below is thrown.
					var fileNoTask = Task.Delay( MAX_TIMEOUT );
					foreach ( int fileNo in Standard.Range( int.MaxValue ) )
					{
						if ( fileNoTask.IsCompleted ) { break; }

						try
						{
							wkDestinationFileName = ( fileNo > 0 ) ? string.Format( wkSequenceNoSuffixFormatWhenFileExists , wkDestinationFileNoBase , fileNo , wkDestinationFileExtension ) : destinationFileName;
						}
						catch
						{
							// A format that string.Format rejects ends the search, which then
							// fails with the exception below. A placeholder rewritten to "{1abc}"
							// is an example.
							break;
						}

						if ( !System.IO.File.Exists( wkDestinationFileName ) )
						{
							fileNoSw = true;
							break;
						}
					}
					if ( !fileNoSw )
					{
						throw new Exception( @"コピー先ファイル名の作成に失敗しました。 " + sequenceNoSuffixFormatWhenFileExists );
					}
					// SeqNo never replaces a file, because the chosen name did not exist when it
					// was checked.
					destinationFileName = wkDestinationFileName;
					break;

				case BehaviorWhenFileExists.Overwrite:
					// Overwrite is handled after the switch, by moving the existing target aside.
					overwriteMode = true;
					break;

				case BehaviorWhenFileExists.DoNothing:
					// Returns without copying, but still reports the existing destination name.
					if ( System.IO.File.Exists( destinationFileName ) )
					{
						return new Result( destinationFileName , @"コピー先ファイルが存在する為、ファイルコピーは行いません。 " + sourceFileName + " → " + destinationFileName );
					}
					break;

				case BehaviorWhenFileExists.Error:
					if ( System.IO.File.Exists( destinationFileName ) )
					{
						throw new Exception( @"コピー先ファイルが存在します。 " + sourceFileName + " → " + destinationFileName );
					}
					break;
			}

			// 退避を有効にしてコピー先が存在していたら、退避処理
			if ( overwriteMode && System.IO.File.Exists( destinationFileName ) )
			{
				// Picks a backup name in the same folder of the form "<base> copy (n)<ext>".
				// Candidate 0 is the destination itself, which exists in this branch, so a
				// numbered name such as "dir\a copy (1).pdf" is chosen.
				var destinationFileNoBase = System.IO.Path.GetFileNameWithoutExtension( destinationFileName );
				var destinationFileExtension = System.IO.Path.GetExtension( destinationFileName );
				var destinationBackupFileNoBase = @"";

				destinationFileNoBase = Path.Combine( destinationFolderName , destinationFileNoBase );

				var fileNoSw = false;
				var fileNoTask = Task.Delay( MAX_TIMEOUT );
				foreach ( int fileNo in Standard.Range( int.MaxValue ) )
				{
					if ( fileNoTask.IsCompleted ) { break; }

					destinationBackupFileNoBase = ( fileNo > 0 ) ? $"{destinationFileNoBase} copy ({fileNo}){destinationFileExtension}" : destinationFileName;
					if ( !System.IO.File.Exists( destinationBackupFileNoBase ) )
					{
						fileNoSw = true;
						break;
					}
				}
				if ( !fileNoSw )
				{
					throw new Exception( @"コピー先ファイルの退避ファイル名の作成に失敗しました。 " + destinationBackupFileNoBase );
				}
				destinationBackupFileName = destinationBackupFileNoBase;

				if ( !Standard.Retry( delegate
				{ /* 排他ロック等でリトライ検討 */
					try
					{
						// Moving the target aside frees its name for the copy. The two-argument
						// File.Copy throws when the destination already exists.
						System.IO.File.Move( destinationFileName , destinationBackupFileName );
					}
					catch ( Exception ex1 )
					{
						exception = ex1;
						return false;
					}
					return true;
				} ) )
				{
					throw new Exception( $"コピー先ファイルの退避リトライに失敗しました。 {sourceFileName} → {destinationFileName} ({exception?.GetType().FullName}: {exception?.Message})" );
				}
			}

			// swCopyRetry stays false if the copy fails or throws. The finally block uses it to
			// choose between cleanup and rollback.
			var swCopyRetry = false;
			try
			{
				// ファイルコピー
				swCopyRetry = Standard.Retry( delegate
				{ /* 排他ロック等でリトライ検討 */
					try
					{
						System.IO.File.Copy( sourceFileName , destinationFileName );
					}
					catch ( Exception ex1 )
					{
						exception = ex1;
						return false;
					}
					return true;
				} );
				if ( !swCopyRetry )
				{
					throw new Exception( $"ファイルのコピーリトライに失敗しました。 {sourceFileName} → {destinationFileName} ({exception?.GetType().FullName}: {exception?.Message})" );
				}

				// 終了
				return new Result( destinationFileName , sourceFileName + " から " + destinationFileName + " へコピーしました。" );
			}
			finally
			{
				try
				{
					// On success the backup of the replaced file is removed. A failure of that
					// delete is ignored.
					if ( swCopyRetry )
					{
						// 正常終了したので退避ファイル削除
						if ( destinationBackupFileName.Length > 0 )
						{
							if ( System.IO.File.Exists( destinationBackupFileName ) )
							{
								Standard.Retry( delegate
								{ /* 排他ロック等でリトライ検討 */
									try
									{
										System.IO.File.Delete( destinationBackupFileName );
									}
									catch ( Exception ex1 )
									{
										exception = ex1;
										return false;
									}
									return true;
								} );
							}
						}
					}
					else
					{
						// ファイルコピーが正常終了しなかったので、リカバリ
						// コピーファイルの削除
						if ( System.IO.File.Exists( destinationFileName ) )
						{
							// The destination name was free before the copy in every mode, so a
							// file found there now is taken as a partial copy and removed.
							Standard.Retry( delegate
							{ /* 排他ロック等でリトライ検討 */
								try
								{
									System.IO.File.Delete( destinationFileName );
								}
								catch
								{
									return false;
								}
								return true;
							} );
						}
						// バックアップファイルを戻す
						if ( destinationBackupFileName.Length > 0 )
						{
							if ( System.IO.File.Exists( destinationBackupFileName ) )
							{
								// The backup is moved back only when the destination name is free
								// again, which puts the original file back in place.
								if ( !System.IO.File.Exists( destinationFileName ) )
								{
									Standard.Retry( delegate
									{ /* 排他ロック等でリトライ検討 */
										try
										{
											System.IO.File.Move( destinationBackupFileName , destinationFileName );
										}
										catch ( Exception ex1 )
										{
											exception = ex1;
											return false;
										}
										return true;
									} );
								}
							}
						}
					}
				}
				catch
				{
					//リカバリ失敗、処理なし
				}
			}
		}

	#endregion

	#region "  ファイルを移動"

		/// <summary>
		/// ファイルを移動する
		/// </summary>
		/// <param name="sourceFileName">移動元ファイル名</param>
		/// <param name="destinationFileName">移動先ファイル名またはフォルダー名</param>
		/// <param name="behaviorWhenFileExists">移動先ファイル既存時の挙動</param>
		/// <param name="destinationType">移動先タイプ</param>
		/// <param name="moveMethod">移動方式</param>
		/// <param name="sequenceNoSuffixFormatWhenFileExists">連番の接尾辞書式</param>
		/// <returns>結果情報</returns>
		public static Result Move( string sourceFileName , 
			string destinationFileName , 
			string behaviorWhenFileExists ,
			string destinationType ,
			string moveMethod ,
			string sequenceNoSuffixFormatWhenFileExists = null )
		{
			// Parses options the same way as the text Copy overload, and also parses the move
			// method, where an empty string selects CopyDelete.
			var wkBehaviorWhenFileExists = BehaviorWhenFileExists.SeqNo;
			var wkDestinationType = DestinationType.File;
			var wkMoveMethod = MoveMethod.CopyDelete;

			switch ( behaviorWhenFileExists.ToLower() )
			{
				case "seqno":
				case "":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.SeqNo;
					break;
				case "overwrite":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.Overwrite;
					break;
				case "donothing":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.DoNothing;
					break;
				case "error":
					wkBehaviorWhenFileExists = BehaviorWhenFileExists.Error;
					break;
				default:
					throw new Exception( @"「移動先ファイル既存時の挙動」に使用できない値が指定されています。 " + behaviorWhenFileExists );
			}
			switch ( destinationType.ToLower() )
			{
				case "file":
				case "":
					wkDestinationType = DestinationType.File;
					break;
				case "folder":
					wkDestinationType = DestinationType.Folder;
					break;
				default:
					throw new Exception( @"「移動先タイプ」に使用できない値が指定されています。 " + destinationType );
			}
			switch ( moveMethod.ToLower() )
			{
				case "copydelete":
				case "":
					wkMoveMethod = MoveMethod.CopyDelete;
					break;
				case "move":
					wkMoveMethod = MoveMethod.Move;
					break;
				default:
					throw new Exception( @"「移動方式」に使用できない値が指定されています。 " + moveMethod );
			}

			return Move( sourceFileName , destinationFileName , wkBehaviorWhenFileExists , wkDestinationType , wkMoveMethod , sequenceNoSuffixFormatWhenFileExists );
		}

		/// <summary>
		/// ファイルを移動する
		/// </summary>
		/// <param name="sourceFileName">移動元ファイル名</param>
		/// <param name="destinationFileName">移動先ファイル名またはフォルダー名</param>
		/// <param name="behaviorWhenFileExists">移動先ファイル既存時の挙動</param>
		/// <param name="destinationType">移動先タイプ</param>
		/// <param name="moveMethod">移動方式</param>
		/// <param name="sequenceNoSuffixFormatWhenFileExists">連番の接尾辞書式</param>
		/// <returns>結果情報</returns>
		public static Result Move( string sourceFileName , 
			string destinationFileName , 
			BehaviorWhenFileExists behaviorWhenFileExists = BehaviorWhenFileExists.SeqNo , 
			DestinationType destinationType = DestinationType.File , 
			MoveMethod moveMethod = MoveMethod.CopyDelete , 
			string sequenceNoSuffixFormatWhenFileExists = null )
		{
			// Follows the same steps as Copy: validation, suffix normalisation, folder creation,
			// name choice and backup of an overwritten target. It then moves the file either with
			// File.Move or by copying and then deleting the source. Backup names use " move (n)"
			// instead of " copy (n)".
			Exception exception = null;
			bool overwriteMode = false;
			var destinationBackupFileName = @"";

			if ( !Enum.IsDefined( typeof( BehaviorWhenFileExists ) , behaviorWhenFileExists ) )
			{
				throw new Exception( $"「移動先ファイル既存時の挙動」に使用できない値が指定されています。 {behaviorWhenFileExists}" );
			}
			if ( !Enum.IsDefined( typeof( DestinationType ) , destinationType ) )
			{
				throw new Exception( $"「移動先タイプ」に使用できない値が指定されています。 {destinationType}" );
			}
			if ( !Enum.IsDefined( typeof( MoveMethod ) , moveMethod ) )
			{
				throw new Exception( $"「移動方式」に使用できない値が指定されています。 {moveMethod}" );
			}
			if ( string.IsNullOrEmpty( sequenceNoSuffixFormatWhenFileExists ) )
			{
				sequenceNoSuffixFormatWhenFileExists = DefaultSequenceNoSuffixFormatWhenFileExists;
			}
			else
			{
				sequenceNoSuffixFormatWhenFileExists = mReBrace.Replace( sequenceNoSuffixFormatWhenFileExists , delegate ( Match m )
				{
					return @"{1" + m.Groups[1].Value + "}";
				} );
			}
			if ( !mReBrace.IsMatch( sequenceNoSuffixFormatWhenFileExists ) )
			{
				sequenceNoSuffixFormatWhenFileExists += DefaultSequenceNoSuffixFormatWhenFileExists;
			}

			// 移動元ファイル名が空文字列の場合は、移動処理を行わない
			if ( sourceFileName.Length == 0 )
			{
				return new Result( "" , $"移動元ファイル名が空文字列だった為、ファイル移動は行いません。" );
			}

			// 移動元ファイルの存在チェック
			if ( !System.IO.File.Exists( sourceFileName ) )
			{
				throw new Exception( $"移動元ファイルが存在しません。 " + sourceFileName );
			}

			// 移動先がフォルダーの場合は、フォルダーにファイル名を結合する
			if ( destinationType == DestinationType.Folder )
			{
				destinationFileName = Path.Combine( destinationFileName , System.IO.Path.GetFileName( sourceFileName ) );
			}

			// 移動先の親フォルダーの存在チェック
			var destinationFolderName = System.IO.Path.GetDirectoryName( destinationFileName );
			if ( destinationFolderName.Length > 0 )
			{
				if ( !System.IO.Directory.Exists( destinationFolderName ) )
				{
					if ( !Standard.Retry( delegate
					{ /*排他ロック等でリトライ検討*/
						try
						{
							System.IO.Directory.CreateDirectory( destinationFolderName );
						}
						catch ( Exception ex1 )
						{
							exception = ex1;
							return false;
						}
						return true;
					} ) )
					{
						throw new Exception( $"コピー先フォルダーの作成に失敗しました。 {destinationFolderName} ({exception?.GetType().FullName}: {exception?.Message})" );
					}
				}
			}

			// 移動先ファイル既存時の挙動
			switch ( behaviorWhenFileExists )
			{
				case BehaviorWhenFileExists.SeqNo:
					var wkDestinationFileNoBase = System.IO.Path.GetFileNameWithoutExtension( destinationFileName );
					var wkDestinationFileExtension = System.IO.Path.GetExtension( destinationFileName );
					var wkDestinationFileName = @"";

					wkDestinationFileNoBase = Path.Combine( destinationFolderName , wkDestinationFileNoBase );

					var wkSequenceNoSuffixFormatWhenFileExists = "{0}" + sequenceNoSuffixFormatWhenFileExists + "{2}";
					var wkFileNoSw = false;
					var wkFileNoTask = Task.Delay( MAX_TIMEOUT );
					foreach ( int wkFileNo in Standard.Range( int.MaxValue ) )
					{
						if ( wkFileNoTask.IsCompleted ) { break; }

						try
						{
							wkDestinationFileName = ( wkFileNo > 0 ) ? string.Format( wkSequenceNoSuffixFormatWhenFileExists , wkDestinationFileNoBase , wkFileNo , wkDestinationFileExtension ) : destinationFileName;
						}
						catch
						{
							break;
						}

						if ( !System.IO.File.Exists( wkDestinationFileName ) )
						{
							wkFileNoSw = true;
							break;
						}
					}
					if ( !wkFileNoSw )
					{
						throw new Exception( @"移動先ファイル名の作成に失敗しました。 " + sequenceNoSuffixFormatWhenFileExists );
					}
					destinationFileName = wkDestinationFileName;
					break;

				case BehaviorWhenFileExists.Overwrite:
					overwriteMode = true;
					break;

				case BehaviorWhenFileExists.DoNothing:
					if ( System.IO.File.Exists( destinationFileName ) )
					{
						return new Result( destinationFileName , @"移動先ファイルが存在する為、ファイル移動は行いません。 " + sourceFileName + " → " + destinationFileName );
					}
					break;

				case BehaviorWhenFileExists.Error:
					if ( System.IO.File.Exists( destinationFileName ) )
					{
						throw new Exception( @"移動先ファイルが存在します。 " + sourceFileName + " → " + destinationFileName );
					}
					break;
			}

			// 退避を有効にしてコピー先が存在していたら、退避処理
			if ( overwriteMode && System.IO.File.Exists( destinationFileName ) )
			{
				var destinationFileNoBase = System.IO.Path.GetFileNameWithoutExtension( destinationFileName );
				var destinationFileExtension = System.IO.Path.GetExtension( destinationFileName );
				var destinationBackupFileNoBase = @"";

				destinationFileNoBase = Path.Combine( destinationFolderName , destinationFileNoBase );

				var wkFileNoSw = false;
				var wkFileNoTask = Task.Delay( MAX_TIMEOUT );
				foreach ( int wkFileNo in Standard.Range( int.MaxValue ) )
				{
					if ( wkFileNoTask.IsCompleted ) { break; }

					// Example: overwriting "dir\a.pdf" moves the existing file to "dir\a move
					// (1).pdf", unless that name is already taken.
					destinationBackupFileNoBase = ( wkFileNo > 0 ) ? $"{destinationFileNoBase} move ({wkFileNo}){destinationFileExtension}" : destinationFileName;
					if ( !System.IO.File.Exists( destinationBackupFileNoBase ) )
					{
						wkFileNoSw = true;
						break;
					}
				}
				if ( !wkFileNoSw )
				{
					throw new Exception( @"移動先ファイルの退避ファイル名の作成に失敗しました。 " + destinationBackupFileNoBase );
				}
				destinationBackupFileName = destinationBackupFileNoBase;

				if ( !Standard.Retry( delegate
				{ /* 排他ロック等でリトライ検討 */
					try
					{
						System.IO.File.Move( destinationFileName , destinationBackupFileName );
					}
					catch ( Exception ex1 )
					{
						exception = ex1;
						return false;
					}
					return true;
				} ) )
				{
					throw new Exception( $"移動先ファイルの退避リトライに失敗しました。 {sourceFileName} → {destinationFileName} ({exception?.GetType().FullName}: {exception?.Message})" );
				}
			}

			var swFileMoveRetry = false;
			try
			{
				// ファイル移動
				if ( moveMethod == MoveMethod.Move )
				{
					// The two-argument File.Move also needs a free destination name, which the
					// backup step above provides in Overwrite mode.
					swFileMoveRetry = Standard.Retry( delegate
					{ /* 排他ロック等でリトライ検討 */
						try
						{
							System.IO.File.Move( sourceFileName , destinationFileName );
						}
						catch ( Exception ex1 )
						{
							exception = ex1;
							return false;
						}
						return true;
					} );
					if ( !swFileMoveRetry )
					{
						throw new Exception( $"ファイルの移動リトライに失敗しました。 {sourceFileName} → {destinationFileName} ({exception?.GetType().FullName}: {exception?.Message})" );
					}
				}
				else
				{
					// ファイルをコピーして元ファイルを削除するファイル移動方式
					// ファイルコピー
					swFileMoveRetry = Standard.Retry( delegate
					{ /* 排他ロック等でリトライ検討 */
						try
						{
							System.IO.File.Copy( sourceFileName , destinationFileName );
						}
						catch ( Exception ex1 )
						{
							exception = ex1;
							return false;
						}
						return true;
					} );
					if ( !swFileMoveRetry )
					{
						throw new Exception( $"ファイルのコピーリトライに失敗しました。 {sourceFileName} → {destinationFileName} ({exception?.GetType().FullName}: {exception?.Message})" );
					}
					// 移動元ファイル削除
					swFileMoveRetry = Standard.Retry( delegate
					{ /* 排他ロック等でリトライ検討 */
						try
						{
							System.IO.File.Delete( sourceFileName );
						}
						catch ( Exception ex1 )
						{
							exception = ex1;
							return false;
						}
						return true;
					} );
					if ( !swFileMoveRetry )
					{
						throw new Exception( $"ファイルの削除リトライに失敗しました。 {sourceFileName} → {destinationFileName} ({exception?.GetType().FullName}: {exception?.Message})" );
					}
				}

				// 終了
				return new Result( destinationFileName , sourceFileName + " から " + destinationFileName + " へ移動しました。" );
			}
			finally
			{
				try
				{
					// Uses the same success cleanup and failure rollback as Copy. Here a failure
					// also covers a source that could not be deleted after a successful copy.
					if ( swFileMoveRetry )
					{
						// 正常終了したので退避ファイル削除
						if ( destinationBackupFileName.Length > 0 )
						{
							if ( System.IO.File.Exists( destinationBackupFileName ) )
							{
								Standard.Retry( delegate
								{ /* 排他ロック等でリトライ検討 */
									try
									{
										System.IO.File.Delete( destinationBackupFileName );
									}
									catch ( Exception ex1 )
									{
										exception = ex1;
										return false;
									}
									return true;
								} );
							}
						}
					}
					else
					{
						// ファイルコピーが正常終了しなかったので、リカバリ
						// コピーファイルの削除
						if ( System.IO.File.Exists( destinationFileName ) )
						{
							Standard.Retry( delegate
							{ /* 排他ロック等でリトライ検討 */
								try
								{
									System.IO.File.Delete( destinationFileName );
								}
								catch
								{
									return false;
								}
								return true;
							} );
						}
						// バックアップファイルを戻す
						if ( destinationBackupFileName.Length > 0 )
						{
							if ( System.IO.File.Exists( destinationBackupFileName ) )
							{
								if ( !System.IO.File.Exists( destinationFileName ) )
								{
									Standard.Retry( delegate
									{ /* 排他ロック等でリトライ検討 */
										try
										{
											System.IO.File.Move( destinationBackupFileName , destinationFileName );
										}
										catch ( Exception ex1 )
										{
											exception = ex1;
											return false;
										}
										return true;
									} );
								}
							}
						}
					}
				}
				catch
				{
					// リカバリ失敗、処理なし
				}
			}
		}

	#endregion

	#region "  ファイルを削除する"

		/// <summary>
		/// ファイルを削除
		/// </summary>
		/// <param name="sourceFileName">削除ファイル名</param>
		public static void Delete( string sourceFileName )
		{
			// A missing file counts as success and is checked on every attempt. Deleting a file
			// that does not exist, or one removed elsewhere between attempts, therefore does
			// nothing.
			Exception exception = null;
			if ( !Standard.Retry( delegate
			{ /* 排他ロック等でリトライ検討 */
				if ( !System.IO.File.Exists( sourceFileName ) )
				{
					return true;
				}
				try
				{
					System.IO.File.Delete( sourceFileName );
				}
				catch ( Exception ex1 )
				{
					exception = ex1;
					return false;
				}
				return true;
			} ) )
			{
				throw new Exception( $"ファイルの削除リトライに失敗しました。 {sourceFileName} ({exception?.GetType().FullName}: {exception?.Message})" );
			}
		}

	#endregion

	#region "  ファイルをゴミ箱に移動する"

		/// <summary>
		/// ファイルをゴミ箱に移動
		/// </summary>
		/// <param name="handle">応答ハンドル</param>
		/// <param name="sourceFileName">削除ファイル名</param>
		/// <param name="allowUndo">元に戻る機能を有効にする</param>
		public static void Remove( IntPtr handle , string sourceFileName , bool allowUndo = true )
		{
			// These flags suppress progress UI, confirmation prompts and error dialogs.
			// FOF_FILESONLY limits a wildcard name to files.
			FOFlags flag = FOFlags.FOF_SILENT
				| FOFlags.FOF_NOCONFIRMATION
				| FOFlags.FOF_FILESONLY
				| FOFlags.FOF_NOCONFIRMMKDIR
				| FOFlags.FOF_NOERRORUI;			// 画面表示なし
			// With FOF_ALLOWUNDO the FO_DELETE operation sends the file to the Recycle Bin;
			// without it the file is deleted permanently.
			if ( allowUndo ) { flag |= FOFlags.FOF_ALLOWUNDO; }

			// 処理情報構築
			SHFILEOPSTRUCT operation = new SHFILEOPSTRUCT
			{
				hwnd = handle ,
				wFunc = FOFunc.FO_DELETE ,
				pFrom = sourceFileName + '\0' ,
				pTo = null ,
				fFlags = flag ,
				fAnyOperationsAborted = false ,
				hNameMappings = IntPtr.Zero ,
				lpszProgressTitle = "Remove File"
			};

			// ファイルのゴミ箱移動
			if ( SHFileOperation( ref operation ) != 0 )
			{
				// pFrom above ends with an extra '\0' because SHFileOperation takes a
				// NUL-separated list of names closed by a second NUL. Any nonzero return is raised
				// as an exception naming the file.
				throw new Exception( @"Windows API SHFileOperation でエラーが発生しました。指定されたファイルやフォルダーが存在しない。指定されたファイルやフォルダーに対するアクセス権が無い。指定されたフォルダーをカレントフォルダーにしているプロセスが存在する。指定されたファイルをオープンしているプロセスが存在する。などが考えられます。 " + sourceFileName );
			}
		}

		/// <summary>
		/// ファイルをゴミ箱に移動
		/// </summary>
		/// <param name="sourceFileName">削除ファイル名</param>
		/// <param name="allowUndo">元に戻る機能を有効にする</param>
		public static void Remove( string sourceFileName , bool allowUndo = true )
		{
			// Passes IntPtr.Zero as the owner window, so the shell operation has no parent window
			// handle.
			File.Remove( IntPtr.Zero , sourceFileName , allowUndo );
		}

	#endregion

	}

}
