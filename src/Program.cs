using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;


namespace FocalConv
{
    partial class Program
    {
        //-------------------------------------------------------------
        // 定数
        //-------------------------------------------------------------
        private const int    CAMERA_COL_NUM = 3;                                 // メーカー名、機種名、換算倍率 の数
        private const int    CAMERA_ROW_NUM = 1024;                              // 保存できるカメラデータの最大数
        private const string CAMERA_DATA_FILE="exif.ini"; 	                     // カメラデータファイル名
        /// <summary>
        /// ReadConfig returns these negative codes, but Main treats any non-zero result alike and
        /// falls back to CreateData.
        /// </summary>
        private const int    FILE_NOT_FOUND = -1;                                // ファイルが存在しません
        private const int    FOLDER_NOT_FOUND = -2;                              // フォルダが存在しません
        /// <summary>
        /// WriteFocal returns this when it filled or appended a table cell; it is the only
        /// condition under which Main calls WriteConfig.
        /// </summary>
        private const int    RET_CAMERA_DATA_CHANGE = 1;                         // カメラデータファイルを更新する必要があります
        /// <summary>
        /// Number of File.Delete attempts on the original image before the temporary copy is left
        /// in place and an error is printed.
        /// </summary>
        private const int    WRITE_PICTURE_RETRY_MAX = 3;                        // JPEGファイルを書き換えるリトライ数（JPEGへの書き込み）
        //-------------------------------------------------------------



		//-------------------------------------------------------------
		// Function   ：メイン関数
		//-------------------------------------------------------------
		static void Main(string[] args)
		{
            int           ia, ib;
            string[,]     camera_data = new string[CAMERA_ROW_NUM, CAMERA_COL_NUM];	                // カメラデータ
            // Number of rows in use. WriteConfig writes rows below this count, and WriteFocal
            // appends a new camera at this index.
            int	          camera_data_num = 0;                                                          // カメラデータの数
            string[]      filelist;                                                                     // 処理するファイルリスト
            string        folder;                                                                       // 処理するデータベースのフォルダ
            string        config_folder;                                                                // 設定ファイルのフォルダ
            // Holds the status code of whichever call ran last; it is not kept between steps.
            int           i=0;                                                                          // 関数の戻り値

            //---------------------------------------------------------
            // カメラデータの読み込み
            //---------------------------------------------------------
            try
            {
                Console.WriteLine("------------------------------------------------------------");
                Console.WriteLine("                  FocalConv  Ver1.00                        ");
                Console.WriteLine("------------------------------------------------------------");
                Console.WriteLine("");
                // Every cell starts as an empty string because ReadConfig fills only the columns a
                // line actually has, and WriteFocal compares data[0,1] and data[1,1] with "" to
                // decide whether to prompt.
                for(ia=0; ia<CAMERA_ROW_NUM; ia++)
                {
                    for(ib=0; ib<CAMERA_COL_NUM; ib++)
                    {
                        camera_data[ia, ib] = "";
                    }
                }

                // The settings file is looked up in the folder of the running assembly, so the
                // same exif.ini is used whatever the current directory is.
                config_folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                i = ReadConfig(config_folder + "\\" + CAMERA_DATA_FILE, ref camera_data,
                    ref camera_data_num);
			    // Only 0 counts as success; both negative codes from ReadConfig lead to the
			    // default table below.
			    if(i == 0)
			    {
                    //---------------------------------------------------------
                    //  上手くいっている場合・・・正しく exif.ini が読み込みできている時
                    //---------------------------------------------------------
                    Console.WriteLine("exif.iniを読み込みできました。");
                    Console.WriteLine("");
			    }
			    else
			    {
                    //---------------------------------------------------------
                    //  読み込みに失敗したら・・・exif.ini が読み込みできなかった時
                    //---------------------------------------------------------
                    CreateData(ref camera_data, ref camera_data_num);

                    Console.WriteLine("exif.iniの読み込みに失敗しました。");
                    Console.WriteLine("このソフトの終了時にexif.iniを生成します。");
                    Console.WriteLine("");
			    }
            //---------------------------------------------------------




            //---------------------------------------------------------
            // exifを編集するファイル指定
            //---------------------------------------------------------
            while (true)
            {
                // ------------------------------------------------
                //  画像ファイルの指定
                // ------------------------------------------------
                if (args.Length == 0)
                {
                    // ---------------------------------------------------
                    //  コマンドライン引数が無い時
                    // ---------------------------------------------------
                    Console.WriteLine("JPEGファイルが存在する”フォルダ名”を入力してください。");
                    Console.WriteLine("フォルダ内に存在する .jpgファイル を検索します。");
                    Console.WriteLine("  例：D:\\DATA\\Pictures");
                    Console.WriteLine("または、JPEGファイル名を入力してください。");
                    Console.WriteLine("  例：D:\\DATA\\Pictures\\sample.jpg");
                    Console.WriteLine("");
                    Console.WriteLine("※終了する場合は、ここで、exitと入力してください。");

                    // Blank or all-space lines are read again. RemoveBlank strips leading and
                    // trailing spaces first, so an entry of only spaces becomes "" and the prompt
                    // repeats.
                    do
                    {
                        folder = Console.ReadLine();
                        CMyString.RemoveBlank(ref folder);  // 文字列先頭の空白文字を削除
                    } while (folder == "");

                    // Each quote is stripped independently, so a path pasted as "D:\DATA\a b.jpg"
                    // with quotes loses both, and a path quoted on one side only is accepted too.
                    if(folder[0] == '\"')
                    {
                        // ---------------------------------------------------
                        //  入力行頭にダブルクォーテーションがある場合は削除する
                        // ---------------------------------------------------
                        folder = folder.Remove(0, 1);
                    }
                    if(folder[folder.Length -1] == '\"')
                    {
                        // ---------------------------------------------------
                        //  入力行末にダブルクォーテーションがある場合は削除する
                        // ---------------------------------------------------
                        folder = folder.Remove(folder.Length - 1, 1);
                    }

                    // The check runs after quote removal and ignores case, so EXIT or "exit" in
                    // quotes also ends the loop.
                    if(folder.ToLower() == "exit")
                    {
                        // ---------------------------------------------------
                        //   exit が入力されたら処理を終了する
                        // ---------------------------------------------------
                        break;
                    }

                    // A path that is not an existing file is treated as a folder. Only *.jpg files
                    // directly inside it are taken. A path that is neither is reported.
                    if (File.Exists(folder))
                    {
                        // ------------------------------------------------
                        //  ファイルが存在する場合
                        // ------------------------------------------------
                        filelist = new string[1];
                        filelist[0] = folder;
                    }
                    else if (!Directory.Exists(folder))
                    {
                        // An empty list makes WriteFocal do nothing and return 0, so the loop
                        // simply asks for another path.
                        filelist = new string[0];
                        Console.WriteLine("");
                        Console.WriteLine("【エラー】指定されたファイルまたはフォルダが存在しません。");
                    }
                    else
                    {
                        // ------------------------------------------------
                        //  ファイルが存在しない場合
                        // ------------------------------------------------
                        filelist = Directory.GetFiles(folder, "*.jpg");
                        if (filelist.Length == 0)
                        {
                            Console.WriteLine("");
                            Console.WriteLine("【エラー】指定されたフォルダにはJPEGファイルが存在しません。");
                        }
                    }
                }
                else
                {
                    // ---------------------------------------------------
                    //  コマンドライン引数が有る時
                    // ---------------------------------------------------
                    ib=0;
                    // Arguments are scanned in order. The first existing folder stops the scan
                    // with ib reset to 0, so a folder wins over files named before it; otherwise
                    // ib ends as the count of existing files. Example: {a.jpg, missing.jpg, b.jpg}
                    // with both jpgs present leaves ib 2 and ia 3.
                    for (ia = 0; ia < args.Length; ia++)
                    {
                        if (Directory.Exists(args[ia]))
                        {
                            // ------------------------------------------------
                            //  フォルダの場合
                            // ------------------------------------------------
                            folder = args[ia];
                            ib = 0;
                            break;
                        }

                        // ------------------------------------------------
                        //  ファイルが存在する場合はカウントする
                        // ------------------------------------------------
                        if (File.Exists(args[ia]))
                        {
                            ib++;
                        }
                    }
                    // ia reaches args.Length only when no folder broke the loop. So ib 0 together
                    // with that means nothing usable was given, while ib 0 with ia inside the
                    // range means a folder sits at args[ia].
                    if (ib == 0 && ia == args.Length)
                    {
                        // ------------------------------------------------
                        //  引数にフォルダもファイルも存在しない場合
                        // ------------------------------------------------
                        filelist = new string[0];
                        Console.WriteLine("");
                        Console.WriteLine("【エラー】指定されたファイルまたはフォルダが存在しません。");
                    }
                    else if (ib == 0)
                    {
                        // ------------------------------------------------
                        //  引数にフォルダ名がある場合の処理
                        // ------------------------------------------------
                        folder = args[ia];
                        // As in typed mode, only *.jpg files directly inside the folder are taken,
                        // and all other arguments are ignored.
                        filelist = Directory.GetFiles(folder, "*.jpg");
                        if (filelist.Length == 0)
                        {
                            Console.WriteLine("");
                            Console.WriteLine("【エラー】指定されたフォルダにはJPEGファイルが存在しません。");
                        }
                    }
                    else
                    {
                        // ------------------------------------------------
                        //  引数にファイルが指定されている場合の処理
                        // ------------------------------------------------
                        filelist = new string[ib];
                        // The second pass copies existing files in argument order. The array was
                        // sized from the first pass's count, so both passes must test the same
                        // File.Exists condition.
                        ib = 0;
                        for (ia = 0; ia < args.Length; ia++)
                        {
                            // ------------------------------------------------
                            //  ファイルが存在する場合
                            // ------------------------------------------------
                            if (File.Exists(args[ia]))
                            {
                                filelist[ib] = args[ia];
                                ib++;
                            }
                        }
                    }
                }
                // ------------------------------------------------



                // ---------------------------------------------------
                //  焦点距離の書き込み
                // ---------------------------------------------------
                Console.WriteLine("");
                i = WriteFocal(ref filelist, ref camera_data, ref camera_data_num);
                Console.WriteLine("");



                // ---------------------------------------------------
                //  カメラデータが変更された場合
                // ---------------------------------------------------
                if(i == RET_CAMERA_DATA_CHANGE)
                {
                    // ------------------------------------------------
                    // ini データの更新
                    // ------------------------------------------------
                    i = WriteConfig(config_folder + "\\" + CAMERA_DATA_FILE, ref camera_data, ref camera_data_num);
			        if(i == 0)
			        {
                        //---------------------------------------------------------
                        //  正常終了処理
                        //---------------------------------------------------------
                        Console.WriteLine("exif.iniに今回の指定内容を書き込みしました。");
			        }
                }



                // ---------------------------------------------------
                //  引数が指定されない場合は、続けて入力してもらう
                // ---------------------------------------------------
                if(args.Length == 0)
                {
                    // In interactive mode the while loop goes round again for the next path, until
                    // exit is entered.
                    Console.WriteLine("");
                    Console.WriteLine("処理が終了しました。");
                    Console.WriteLine("------------------------------------------------------------");
                    Console.WriteLine("");
                }
                else
                {
                    // ------------------------------------------------
                    //  正常終了処理
                    // ------------------------------------------------
                    Console.WriteLine("処理が終了しました。Enter キーを押してください。");
                    // With arguments the files are processed once; this pause keeps the console
                    // window open before Main returns.
                    Console.ReadLine();
                    break;
                }
            //---------------------------------------------------------
            }
        }
        catch (Exception e)
        {
            //---------------------------------------------------------
            //  エラー処理・・・プログラムがクラッシュしそうな場合に飛ばされる処理
            //---------------------------------------------------------
            Console.WriteLine("");
            // Any exception from any step, such as a file that cannot be opened as an image, lands
            // here and ends the whole run. Table changes not yet saved by WriteConfig are not
            // written.
            Console.WriteLine("【エラー】エラーが発生しました。\n\n{0}", e);
            Console.WriteLine("");
            Console.WriteLine("途中終了しました。Enter キーを押してください。");
            Console.ReadLine();
        }
	}



    //-------------------------------------------------------------
    // Function   ：config 作成
    // Description：作者名、撮影編集著作権者、メーカー、機種、換算倍率 を設定する
    // Parameter  ：data = カメラメーカー名とカメラ機種名
    // Parameter  ：data_row = カメラメーカー名とカメラ機種名の行数
    // Return     ：0:正常終了
    //-------------------------------------------------------------
    static int CreateData(ref string[,] data, ref int data_row)
    {
        int RetVal = 0;



        // ------------------------------------------------
        //  作者名、撮影編集著作権者、カメラデータの見出し
        // ------------------------------------------------
        data[0, 0] = "作者名";
        // Labels sit in column 0 so that every line has the label-tab-value layout that ReadConfig
        // and WriteConfig use; the values in column 1 stay empty until WriteFocal prompts.
        data[1, 0] = "撮影編集著作権者";
        data[2, 0] = "メーカー名";
        data[2, 1] = "機種";
        data[2, 2] = "換算倍率";
        // Rows 0 to 2 are filled, so a data_row of 3 makes WriteConfig write the two label lines,
        // the blank line and the heading line until a camera is added.
        data_row = 3;



        return RetVal;
    }



    //-------------------------------------------------------------
    // Function   ：config 読み込み
    // Description：作者名、撮影編集著作権者、カメラメーカー名とカメラ機種名の読み込み
    // Parameter  ：file = 設定ファイル名
    // Parameter  ：data = カメラメーカー名とカメラ機種名
    // Parameter  ：data_row = カメラメーカー名とカメラ機種名の行数
    // Return     ：0:正常終了
    //              FILE_NOT_FOUND:ファイルが存在しません
    //              FOLDER_NOT_FOUND:フォルダが存在しません
    //-------------------------------------------------------------
    static int ReadConfig(string file, ref string[,] data, ref int data_row)
    {
        int RetVal = 0;
        string line;
        string[] cols;
        int row = 0;


        // ------------------------------------------------
        //  ファイル、フォルダの存在確認
        // ------------------------------------------------
        if (!File.Exists(file))
        {
            // A missing folder is told apart from a missing file, although Main handles both the
            // same way.
            if (!Directory.Exists(Path.GetDirectoryName(file)))
            {
                return FOLDER_NOT_FOUND;
            }
            return FILE_NOT_FOUND;
        }


        // ------------------------------------------------
        //  読み込みファイルを開く
        // ------------------------------------------------
        StreamReader sr = new StreamReader(file, Encoding.Default);


        // ------------------------------------------------
        //  作者名、撮影編集著作権者、空行の次からカメラデータ
        // ------------------------------------------------
        for (int i = 0; (line = sr.ReadLine()) != null && row < CAMERA_ROW_NUM; i++)
        {
            if (i == 2)
            {
                continue;   // 空行
            }
            // Lines are split on tabs only. Columns past the third are dropped, and cells a short
            // line lacks keep their earlier value, "" from Main. The loop ends at end of file or
            // once CAMERA_ROW_NUM rows are stored, whichever comes first.
            cols = line.Split('\t');
            for (int ic = 0; ic < cols.Length && ic < CAMERA_COL_NUM; ic++)
            {
                data[row, ic] = cols[ic];
            }
            row++;
        }
        sr.Close();
        // data_row counts stored rows, not file lines, so the skipped blank line is not included.
        data_row = row;



        return RetVal;
    }



	//-------------------------------------------------------------
	// Function   ：config 書き込み
	// Description：カメラメーカー名とカメラ機種名の書き込み
    // Parameter  ：file = 設定ファイル名
    // Parameter  ：data = カメラメーカー名とカメラ機種名
    // Parameter  ：data_row = カメラメーカー名とカメラ機種名の行数
	// Return     ：0:正常終了
	//-------------------------------------------------------------
    static int WriteConfig(string file, ref string[,] data, ref int data_row)
	{
		int RetVal = 0;


        // ------------------------------------------------
        //  書き込みファイルを開く
        // ------------------------------------------------
		StreamWriter sw = new StreamWriter(file, false, Encoding.Default);


        // ------------------------------------------------
        //  作者名、撮影編集著作権者
        // ------------------------------------------------
        sw.WriteLine("{0}\t{1}", data[0, 0], data[0, 1]);
		sw.WriteLine("{0}\t{1}", data[1, 0], data[1, 1]);
		// This is the line ReadConfig skips by position; removing it or writing anything else here
		// would shift every following row by one on the next read.
		sw.WriteLine();


        // ------------------------------------------------
        //  配列の中身の数だけ書き込みする
        // ------------------------------------------------
		for(int i=2; i<data_row; i++){
			// Rows from 2 upward are written with all three columns, including the heading row
			// from CreateData. The file is opened without append, so its contents always match the
			// table exactly.
			sw.WriteLine("{0}\t{1}\t{2}", data[i, 0], data[i, 1], data[i, 2]);
        }
        sw.Close();



		return RetVal;
	}



	//-------------------------------------------------------------
	// Function   ：分数に変換する
	// Description：実数値のExif情報を分数に変換する
	// Parameter  ：in_data	= 志望した実数値のExif情報
	// Parameter  ：out_numerator = 変換された分子      ※面倒なので、このバージョンではint64実装してない。
	// Parameter  ：out_denominator = 変換された分母    ※面倒なので、このバージョンではint64実装してない。
	// Return     ：0:正常終了
	//-------------------------------------------------------------
    static int ConvertRational(double in_data, ref int out_numerator, ref int out_denominator)
	{
		int RetVal = 0;
		int denominator;
		double value = 0;


        //-------------------------------------------------------------
        //  3.14159265... だと 変換できないので 小数点第4位を四捨五入しておく
        //-------------------------------------------------------------
        in_data = Math.Round(in_data, 3);


        //-------------------------------------------------------------
        //  変換
        //-------------------------------------------------------------
		for(denominator = 1; denominator < 1000000; denominator*=10)
		{
			// Denominators 1, 10, 100 up to 100000 are tried, and the first that makes the value
			// whole is kept. Example 11.7: at 1 it is not whole, at 10 it gives 117, so the result
			// is 117/10. The input was already rounded to three decimals, so a denominator of 1000
			// is reached at most.
			value = Math.Round(in_data * denominator, 3);   // 1.1 * 10 = 11.000000000000002 などの誤差を除く
			if(value - Math.Floor(value) == 0)
			{
				// The outputs are assigned only on a match; until then they keep the values the
				// caller passed in.
				out_denominator = denominator;
				// value has no fractional part at this point, so the cast to int drops nothing
				// after the decimal point.
				out_numerator = (int)value;
				break;
			}
		}


        //-------------------------------------------------------------
        //  終了
        //-------------------------------------------------------------
 		return RetVal;
	}



	//-------------------------------------------------------------
	// Function   ：Jpeg画像 と config 書き込み
	// Description：カメラメーカー名とカメラ機種名の読み込み。
    //              画像データの書き込み。
	// Parameter  ：file = 書き込みファイルリスト
	// Parameter  ：data = カメラメーカー名とカメラ機種名
	// Parameter  ：data_row = カメラメーカー名とカメラ機種名の行数
	// Return     ：0:正常終了
    //              1:カメラデータ変更
	//-------------------------------------------------------------
    static int WriteFocal(ref string[] file, ref string[,] data, ref int data_row)
	{
        // Set to RET_CAMERA_DATA_CHANGE whenever a table cell is filled and never reset, so one
        // change anywhere in the file list is enough for Main to save the table.
        int     RetVal = 0;
		int	    ia, ib, ic;
        Bitmap  myPict;
        PropertyItem PropItem;         // 書き込み先のExif項目
        string  Maker;                 // Exifのメーカー
        string  Model;                 // Exifの機種
        double  F35 = 0;               // Exifの35mm換算焦点距離 正常にコンパイルできないので 0 で初期化
        int     EXIF_F35 = -1;         // Exifの35mm換算焦点距離(ID 41989, 0xA405)の位置 EXIFに存在しない場合は -1 が代入される
        double  FocalLength = 0;       // Exifの焦点距離         正常にコンパイルできないので 0 で初期化
        int     EXIF_FocalLength = -1; // Exifの焦点距離(ID 37386, 0x920A)の位置
        double  MaxAperture = 0;       // Exifのレンズ最小F値　 正常にコンパイルできないので 0 で初期化   　F値ではなくて、APEX値
        int     EXIF_MaxAperture = -1; // Exifのレンズ最小F値(ID 37381, 0x9205)の位置
        string  NewAuthor = "";        // 新しい作者名
        int     EXIF_Author = -1;      // Exifの作者名(ID 315)の位置
        string  NewCopyright = "";     // 新しい撮影編集著作権者
        int     EXIF_Copyright = -1;   // Exifの撮影著作権者(ID 33432)の位置
        // These two defaults persist across files within one call. 0 means ask for each file, a
        // positive value is reused silently, and -1 means skip for every remaining file. Each call
        // starts them at 0 again, so every batch from Main asks afresh.
        double  DefaultFocalLength = 0;    // マイナスで入力された焦点距離 (-1:最後まで書き込みしない)
        double  DefaultMaxAperture = 0;    // マイナスで入力されたレンズ最小F値のAPEX値 (-1:最後まで書き込みしない)
        string  ans;                   // 回答をもらう時に使う
        // The image is saved only when this is 1; otherwise the bitmap is just disposed.
        int     updated_picture;       // Exif情報を更新した場合は 1
        int     RetryCnt;              // ファイル書き換えリトライ回数



        //------------------------------------------------------
        //  入力ファイルの数だけ繰り返す
        //------------------------------------------------------
        for (ia = 0; ia < file.Length; ia++)
        {
            //------------------------------------------------------
            //  jpeg編集のための初期化
            //------------------------------------------------------
            myPict = new System.Drawing.Bitmap(file[ia]);
            Console.WriteLine("画像ファイル {0} ", Path.GetFileName(file[ia]));
            // Every per-file value is reset here so nothing read from one image carries into the
            // next; only the Default values and the table carry over.
            Maker = "";
            Model = "";
            MaxAperture = 0;
            EXIF_MaxAperture = -1;
            F35 = 0;
            EXIF_F35 = -1;
            FocalLength = 0;
            EXIF_FocalLength = -1;
            NewCopyright = "";
            EXIF_Copyright = -1;
            NewAuthor = "";
            EXIF_Author  = -1;
            updated_picture = 0;




            //------------------------------------------------------
            //  Exifの情報 ( myPict.PropertyItems ) の中で、焦点距離情報を探す
            //------------------------------------------------------
            for (ib = 0; ib < myPict.PropertyItems.Length; ib++)
            {
                //---------------------------------------------------------
                // カメラメーカーと機種名を得る
                //---------------------------------------------------------
                if (myPict.PropertyItems[ib].Id == 0x10f) {
                    //----------------------------------------
                    // メーカー名が取得できた場合
                    //----------------------------------------
                    Maker = System.Text.Encoding.ASCII.GetString(myPict.PropertyItems[ib].Value);
                    // ASCII tags usually end in NUL characters. Trim('\0') removes them from both
                    // ends so the text can equal the maker stored in the table, which ReadConfig
                    // keeps without NULs.
                    Maker = Maker.Trim('\0');                 //  NULL文字削除
                    CMyString.RemoveBlank(ref Maker);         //  Exifのデータが空白の場合があるので、空白削除を行う
                }
                else if (myPict.PropertyItems[ib].Id == 0x110) {
                    //----------------------------------------
                    // カメラ機種名が取得できた場合
                    //----------------------------------------
                    Model = System.Text.Encoding.ASCII.GetString(myPict.PropertyItems[ib].Value);
                    Model = Model.Trim('\0');                 //  NULL文字削除
                    CMyString.RemoveBlank(ref Model);         //  Exifのデータが空白の場合があるので、空白削除を行う
                }
                else if (myPict.PropertyItems[ib].Id == 0x013b ) {
                    //----------------------------------------
                    // 撮影者名
                    //----------------------------------------
                    NewAuthor = Encoding.ASCII.GetString(myPict.PropertyItems[ib].Value);
                    NewAuthor = NewAuthor.Trim('\0');               //  NULL文字削除
                    CMyString.RemoveBlank(ref NewAuthor);         //  Exifのデータが空白の場合があるので、空白削除を行う
					// The index is used only when the tag exists but reads as empty after
					// trimming; the write step then overwrites this same item.
					EXIF_Author = ib;
                }
                else if (myPict.PropertyItems[ib].Id == 0x8298 ) {
                    //----------------------------------------
                    // 撮影編集著作権者
                    //----------------------------------------
                    NewCopyright = Encoding.ASCII.GetString(myPict.PropertyItems[ib].Value);
                    NewCopyright = NewCopyright.Trim('\0');               //  NULL文字削除
                    CMyString.RemoveBlank(ref NewCopyright);         //  Exifのデータが空白の場合があるので、空白削除を行う
					EXIF_Copyright = ib;
                }
                else if (myPict.PropertyItems[ib].Id == 0x9205 ) {
                    //----------------------------------------
                    // レンズ最小F値  
                    // ※F値ではなくて、APEX値
                    //----------------------------------------
                    MaxAperture = (double)(
                                            myPict.PropertyItems[ib].Value[0+0] + 
                                            myPict.PropertyItems[ib].Value[0+1]*0x100 +
                                            myPict.PropertyItems[ib].Value[0+2]*0x10000 +
                                            myPict.PropertyItems[ib].Value[0+3]*0x1000000
                                           ) / (double)(
                                            myPict.PropertyItems[ib].Value[0+4] + 
                                            myPict.PropertyItems[ib].Value[0+5]*0x100 +
                                            myPict.PropertyItems[ib].Value[0+6]*0x10000 +
                                            myPict.PropertyItems[ib].Value[0+7]*0x1000000);
                    // The value is an unsigned rational: the first four bytes, low byte first, are
                    // the numerator and the next four the denominator. Example: bytes 97 0 0 0 100
                    // 0 0 0 give 97/100 = 0.97.
                    EXIF_MaxAperture = ib;
                }
                else if (myPict.PropertyItems[ib].Id == 0x920A ) {
                    //----------------------------------------
                    // 焦点距離 
                    //----------------------------------------
                    FocalLength = (double)(
                                            myPict.PropertyItems[ib].Value[0+0] + 
                                            myPict.PropertyItems[ib].Value[0+1]*0x100 +
                                            myPict.PropertyItems[ib].Value[0+2]*0x10000 +
                                            myPict.PropertyItems[ib].Value[0+3]*0x1000000
                                           ) / (double)(
                                            myPict.PropertyItems[ib].Value[0+4] + 
                                            myPict.PropertyItems[ib].Value[0+5]*0x100 +
                                            myPict.PropertyItems[ib].Value[0+6]*0x10000 +
                                            myPict.PropertyItems[ib].Value[0+7]*0x1000000);
                    // The layout is the same as the aperture's. A zero numerator leaves
                    // FocalLength at 0, which the code below treats as missing.
                    EXIF_FocalLength = ib;
                }
                else if (myPict.PropertyItems[ib].Id == 0xA405)
                {
                    //----------------------------------------
                    // 35mm換算焦点距離
                    //----------------------------------------
                    F35 = myPict.PropertyItems[ib].Value[0] + myPict.PropertyItems[ib].Value[1] * 0x100;
                    // The equivalent length is a 16-bit integer read from two bytes, low byte
                    // first. A stored 0 counts the same as an absent tag further down.
                    EXIF_F35 = ib;
                }
            }





            //------------------------------------------------------
            //  Exifの中に 作者名 情報 がないとき
            //------------------------------------------------------
			if(NewAuthor == "")
			{
                //----------------------------------------
                //  書き込み先の項目を取得する
                //  ※項目が存在しない場合は最後の項目をひな型にする
                //----------------------------------------
				if(EXIF_Author == -1)
				{
					// ib equals PropertyItems.Length once the scan loop ends, so ib-1 is the last
					// existing item. System.Drawing offers no public PropertyItem constructor, so
					// an existing item is taken as the template and its Id, Type, Len and Value
					// are overwritten. A file with no item at all gets one from the non-public
					// constructor.
					PropItem = (ib == 0) ? (PropertyItem)Activator.CreateInstance(typeof(PropertyItem), true) : myPict.PropertyItems[ib-1];
				}
				else
				{
					PropItem = myPict.PropertyItems[EXIF_Author];
				}
				// Id and Type (2, ASCII text) are set whether the item came from the template or
				// from the existing tag, so the template's own identity is always replaced.
				PropItem.Id = 0x013b;
				PropItem.Type = 0x2;

                //----------------------------------------
                //  カメラデータ配列に 作者名 がない時は入力してもらう
                //----------------------------------------
                if(data[0, 1] == "")
                {
                    // Flagging the change makes Main save the typed name, so later files and later
                    // runs reuse it without asking.
                    RetVal = RET_CAMERA_DATA_CHANGE;

			        Console.WriteLine("");
			        Console.WriteLine("");
			        Console.WriteLine("EXIFに書き込む 作者名 を入力してください。");
                    ans = Console.ReadLine();
                    CMyString.RemoveBlank(ref ans);         // 行初めに付く空白を削除する
                    data[0, 1] = ans;
                }
				// The text gets a terminating NUL, the form in which ASCII Exif strings are
				// stored. Encoding.ASCII writes each non-ASCII character as '?'.
				PropItem.Value = System.Text.Encoding.ASCII.GetBytes(data[0, 1] + '\0');


                //----------------------------------------
                //  作成した作者名を Exif に追加する
                //----------------------------------------
		        PropItem.Len = PropItem.Value.Length;
                // Len has to match Value's length before this call. SetPropertyItem adds the item,
                // or replaces the one with the same Id in the image's property list.
                myPict.SetPropertyItem(PropItem);
	            Console.WriteLine("  作者名を書き込みました");
                updated_picture = 1;
			}
			else
			{
				Console.WriteLine("  作者名はすでに存在します");
			}





            //------------------------------------------------------
            //  Exifの中に 撮影編集著作権 情報 がないとき
            //------------------------------------------------------
            if (NewCopyright == "")
            {
                //----------------------------------------
                //  書き込み先の項目を取得する
                //  ※項目が存在しない場合は最後の項目をひな型にする
                //----------------------------------------
                if (EXIF_Copyright == -1)
                {
                    // The template choice is the same as for the author: the last scanned item, or
                    // a newly created instance when the image has none.
                    PropItem = (ib == 0) ? (PropertyItem)Activator.CreateInstance(typeof(PropertyItem), true) : myPict.PropertyItems[ib - 1];
                }
                else
                {
                    PropItem = myPict.PropertyItems[EXIF_Copyright];
                }
                PropItem.Id = 0x8298;
                PropItem.Type = 0x2;

                //----------------------------------------
                //  カメラデータ配列に 撮影編集著作権者 がない時は入力してもらう
                //----------------------------------------
                if(data[1, 1] == "")
                {
                    RetVal = RET_CAMERA_DATA_CHANGE;

                    Console.WriteLine("");
                    Console.WriteLine("");
                    Console.WriteLine("EXIFに書き込む 撮影著作権者/編集著作権者 を入力してください。");
                    ans = Console.ReadLine();
                    CMyString.RemoveBlank(ref ans);         // 行初めに付く空白を削除する
                    data[1, 1] = ans;
                }
                // This uses the same NUL-terminated ASCII form as the author value.
                PropItem.Value = Encoding.ASCII.GetBytes(data[1, 1] + "\0");


                //----------------------------------------
                //  作成した撮影編集著作権を Exif に追加する
                //----------------------------------------
                PropItem.Len = PropItem.Value.Length;
                myPict.SetPropertyItem(PropItem);
                Console.WriteLine("  撮影編集著作権者を書き込みました");
                updated_picture = 1;
            }
            else
            {
                //----------------------------------------
                //  Exifの中に 撮影編集著作権 情報 があるとき
                //----------------------------------------
                Console.WriteLine("  撮影編集著作権者はすでに存在します");
            }







			//------------------------------------------------------
			//  Exifの中に 焦点距離、メーカー名、機種名 がすべて存在しない
			//------------------------------------------------------
            if (FocalLength == 0 && Maker == "" && Model == "")
            {
                //---------------------------------------------------------
                //  焦点距離、メーカー名、機種名 が存在しなかったことを表示する
                //---------------------------------------------------------
		        Console.WriteLine("  焦点距離・メーカー名・機種名が存在しません");
            }
			else
			{
				//------------------------------------------------------
				//  Exifの焦点距離が存在しないとき
				//------------------------------------------------------
				if(FocalLength == 0)
				{
					//------------------------------------------------------
					//  前回指定された焦点距離がない時は入力してもらう
					//------------------------------------------------------
					if(DefaultFocalLength == 0)
					{
						Console.WriteLine("");
						Console.WriteLine("");
						Console.WriteLine("画像ファイル {0} の焦点距離が不明です。", Path.GetFileName(file[ia]));
						Console.WriteLine("焦点距離を入力してください。");
						Console.WriteLine("※マイナスの焦点距離を入力すると、");
						Console.WriteLine("  焦点距離が存在しない最後の画像ファイルまで、この焦点距離になります。");
						Console.WriteLine("　例：-11.7");
						Console.WriteLine("　    ・・・焦点距離が存在しない最後の画像ファイルまで、 11.7 mm とする");
						Console.WriteLine("※焦点距離を書き込まない場合は 0 を入力してください。");
						Console.WriteLine("　このとき、-0 と入力すれば、最後の画像ファイルまで書き込みしません。");
						do{
							ans = Console.ReadLine();
                            CMyString.RemoveBlank(ref ans);         // 行初めに付く空白を削除する
						}while(!double.TryParse(ans, out _));   // 数値でなければ入力し直してもらう

						// Only the exact text -0 disables focal length and aperture for the rest
						// of this call. "-0.0" parses to zero, is not below zero, and so skips
						// just this one file.
						if(ans == "-0")
						{
							// Both defaults go to -1 together, so the aperture prompt is also
							// suppressed for all later files.
							DefaultFocalLength = -1;
							DefaultMaxAperture = -1;
						}
						else
						{
							// A positive answer applies to this file only. A negative one is made
							// positive and kept as the default; for example, -11.7 writes 11.7
							// here and on every later file lacking a focal length.
							FocalLength = Convert.ToDouble(ans);
							if(FocalLength < 0)
							{
								FocalLength *= -1;
								DefaultFocalLength = FocalLength;
							}
						}
					}
					else
					{
						//------------------------------------------------------
						//  前回指定された焦点距離を使用する
						//------------------------------------------------------
						FocalLength = DefaultFocalLength;
					}


					//------------------------------------------------------
					//  焦点距離情報の書き込み
					//------------------------------------------------------
					if (FocalLength > 0)
					{
                        int numerator = 0, denominator = 0;



                        // Example: 11.7 becomes numerator 117 and denominator 10.
                        ConvertRational(FocalLength, ref numerator, ref denominator);



                        //----------------------------------------
                        //  書き込み先の項目を取得する
                        //  ※項目が存在しない場合は最後の項目をひな型にする
                        //----------------------------------------
						if(EXIF_FocalLength == -1)
						{
							// ib still holds the item count from the scan, so ib-1 is the last
							// item and serves only as a template; its Id, Type, Value and Len are
							// all replaced below.
							PropItem = myPict.PropertyItems[ib-1];
						}
						else
						{
							PropItem = myPict.PropertyItems[EXIF_FocalLength];
						}
                        //----------------------------------------
                        //  作成した焦点距離情報を Exif に追加する
                        //----------------------------------------
						PropItem.Id = 0x920A;
						PropItem.Type = 0x5;	// Unsigned rational
						PropItem.Value = new byte[8];
						// The numerator and then the denominator are written as four bytes each,
						// low byte first, mirroring how the scan reads them. Each (byte) cast
						// keeps the low eight bits. Example: 117/10 gives 117 0 0 0 10 0 0 0, and
						// a denominator of 1000 gives 232 3 0 0.
						PropItem.Value[0] = (byte)numerator;
						PropItem.Value[1] = (byte)(numerator / 0x100);
						PropItem.Value[2] = (byte)(numerator / 0x10000);
						PropItem.Value[3] = (byte)(numerator / 0x1000000);
						PropItem.Value[4] = (byte)(denominator);
						PropItem.Value[5] = (byte)(denominator / 0x100);
						PropItem.Value[6] = (byte)(denominator / 0x10000);
						PropItem.Value[7] = (byte)(denominator / 0x1000000);
						// One rational is eight bytes long.
						PropItem.Len = 8;
                        myPict.SetPropertyItem(PropItem);
						Console.WriteLine("  焦点距離 {0} を書き込みました", FocalLength);
                        updated_picture = 1;
					}
					else
					{
                        //----------------------------------------
                        //  焦点距離を書き込まない場合
                        //----------------------------------------
                        Console.WriteLine("  焦点距離の書き込みをスキップしました。");
					}



					//------------------------------------------------------
					//  焦点距離があって、前回指定されたレンズ最小F値がない場合
					//------------------------------------------------------
					if((FocalLength != 0) && (DefaultMaxAperture == 0))
					{
						//------------------------------------------------------
						//  レンズ最小F値を入力してもらう
						//------------------------------------------------------
						Console.WriteLine("");
						Console.WriteLine("");
						Console.WriteLine("画像ファイル {0} のレンズ最小F値が不明です。", Path.GetFileName(file[ia]));
						Console.WriteLine("レンズ最小F値を入力してください。");
						Console.WriteLine("※マイナスのレンズ最小F値を入力すると、");
						Console.WriteLine("  レンズ最小F値が存在しない最後の画像ファイルまで、このレンズ最小F値になります。");
						Console.WriteLine("　例：-1.4");
						Console.WriteLine("　    ・・・レンズ最小F値が存在しない最後の画像ファイルまで、 1.4 とする");
						Console.WriteLine("※レンズ最小F値を書き込まない場合は 0 を入力してください。");
						Console.WriteLine("　このとき、-0 と入力すれば、最後の画像ファイルまで書き込みしません。");
						do{
							ans = Console.ReadLine();
                            CMyString.RemoveBlank(ref ans);         // 行初めに付く空白を削除する
						}while(!double.TryParse(ans, out _));   // 数値でなければ入力し直してもらう

						// Here -0 stops only the aperture prompt; the focal length default is left
						// unchanged.
						if(ans == "-0")
						{
							DefaultMaxAperture = -1;
						}
						else
						{
							// The entry is an f-number, stored as APEX 2·log2(F). Example: F1.4
							// gives 2 × 0.4854 ≈ 0.971. Entering 0 gives negative infinity and
							// entering 1 gives 0, so neither is written below. A negative entry
							// keeps its APEX value as the default for later files.
							MaxAperture = Convert.ToDouble(ans);
							if(MaxAperture < 0)
							{
								MaxAperture *= -1;

                                //---------------------------------------------------------
                                // Exif は APEX値で保存するので F値 → APEX値 に変換する
                                //---------------------------------------------------------
								MaxAperture = 2.0 * Math.Log(MaxAperture, 2.0);

								DefaultMaxAperture = MaxAperture;
							}
							else
							{
                                //---------------------------------------------------------
                                // Exif は APEX値で保存するので F値 → APEX値 に変換する
                                //---------------------------------------------------------
								MaxAperture = 2.0 * Math.Log(MaxAperture, 2.0);
							}
						}
					}
					else
					{
						//------------------------------------------------------
						//  前回指定されたレンズ最小F値を使用する
						//------------------------------------------------------
						MaxAperture = DefaultMaxAperture;
					}



					//------------------------------------------------------
					//  レンズ最小F値の書き込み
					//------------------------------------------------------
					if (MaxAperture > 0)
					{
                        int numerator = 0, denominator = 0;



                        // ConvertRational rounds the APEX value to three decimals first, so 0.971
                        // becomes 971/1000.
                        ConvertRational(MaxAperture, ref numerator, ref denominator);


                        //----------------------------------------
                        //  書き込み先の項目を取得する
                        //  ※項目が存在しない場合は最後の項目をひな型にする
                        //----------------------------------------
						if(EXIF_MaxAperture == -1)
						{
							// As for the focal length, the last scanned item is only a template
							// and all its fields are replaced.
							PropItem = myPict.PropertyItems[ib-1];
						}
						else
						{
							PropItem = myPict.PropertyItems[EXIF_MaxAperture];
						}
                        //----------------------------------------
                        //  作成したレンズ最小F値を Exif に追加する
                        //----------------------------------------
						PropItem.Id = 0x9205;
						PropItem.Type = 0x5;	// Unsigned rational
						PropItem.Value = new byte[8];
						PropItem.Value[0] = (byte)numerator;
						PropItem.Value[1] = (byte)(numerator / 0x100);
						PropItem.Value[2] = (byte)(numerator / 0x10000);
						PropItem.Value[3] = (byte)(numerator / 0x1000000);
						PropItem.Value[4] = (byte)(denominator);
						PropItem.Value[5] = (byte)(denominator / 0x100);
						PropItem.Value[6] = (byte)(denominator / 0x10000);
						PropItem.Value[7] = (byte)(denominator / 0x1000000);
						PropItem.Len = 8;
                        myPict.SetPropertyItem(PropItem);
						// The printout converts APEX back to an f-number with sqrt(2^APEX); for
						// 0.971 that is about 1.4.
						Console.WriteLine("  レンズ最小F値 {0} を書き込みました", System.Math.Sqrt( System.Math.Pow(2, MaxAperture) ));
                        updated_picture = 1;
					}
					else
					{
                        //----------------------------------------
                        //  レンズ最小F値を書き込まない場合
                        //----------------------------------------
                        Console.WriteLine("  レンズ最小F値の書き込みをスキップしました。");
					}
				}
				else
				{


                    //------------------------------------------------------
                    //  焦点距離も Exif に含まれている場合。
                    //------------------------------------------------------
					Console.WriteLine("  焦点距離はすでに存在します");
                    // In this branch the image already has a focal length, so nothing is asked;
                    // MaxAperture here is only what the scan read.
                    if (MaxAperture > 0)
                    {
                        //------------------------------------------------------
                        //  レンズ最小F値が Exif に含まれている場合
                        //------------------------------------------------------
                        Console.WriteLine("  レンズ最小F値はすでに存在します");
                    }
                    else
                    {
                        //------------------------------------------------------
                        //  レンズ最小F値が Exif に含まれていない場合。
                        //------------------------------------------------------
                        Console.WriteLine("  レンズ最小F値は存在しません");
                    }
				}





				//------------------------------------------------------
				//  Exifの中に 35mm換算焦点距離情報 がない
				//------------------------------------------------------
				if((FocalLength > 0) && (F35 == 0))
				{
					//------------------------------------------------------
					//  カメラデータ配列から 換算倍率 に合致するものを探す
					//------------------------------------------------------
					double magnification = -1;
					// The search needs an exact match on the trimmed maker and model across all
					// data_row rows, including the label and heading rows, and stops at the first
					// match.
					for (ic = 0; ic < data_row; ic++)
					{
						if (data[ic, 0] == Maker && data[ic, 1] == Model)
						{
							// A stored 0 means a factor of 0 was entered earlier, so the camera is
							// found but skipped below without a new prompt.
							magnification = Convert.ToDouble(data[ic, 2]);
							break;
						}
					}
					if (magnification == -1)
					{
						//------------------------------------------------------
						//  カメラ倍率が存在しない場合
						//------------------------------------------------------
						RetVal = RET_CAMERA_DATA_CHANGE;
						Console.WriteLine("");
						Console.WriteLine("");
						Console.WriteLine("{0} {1} の 換算倍率 を入力してください。", Maker, Model);
						Console.WriteLine("※換算倍率が不明の場合は、0 を入力してください。");
						Console.WriteLine("　このときは、書き込みしません。");
						do{
							ans = Console.ReadLine();
                            CMyString.RemoveBlank(ref ans);         // 行初めに付く空白を削除する
						}while(!double.TryParse(ans, out _));   // 数値でなければ入力し直してもらう
						// The answer is stored in column 2 as typed, sign included; for this file
						// only its absolute value is used.
						data[data_row,2] = ans;
						magnification = Convert.ToDouble(data[data_row,2]);
						if(magnification < 0)
						{
							magnification *= -1;
						}
						//------------------------------------------------------
						//  カメラデータ配列の更新
						//------------------------------------------------------
						data[data_row,0] = Maker;	// Maker
						data[data_row,1] = Model;	// Model
						data_row++;
					}



					//------------------------------------------------------
					//  35mm換算焦点距離の作成
					//------------------------------------------------------
                    if (magnification > 0)
                    {
                        //----------------------------------------
                        //  書き込み先の項目を取得する
                        //  ※項目が存在しない場合は最後の項目をひな型にする
                        //----------------------------------------
						if(EXIF_F35 == -1)
						{
							// The last scanned item is again a template whose Id, Type, Value and
							// Len are all replaced.
							PropItem = myPict.PropertyItems[ib-1];
						}
						else
						{
							PropItem = myPict.PropertyItems[EXIF_F35];
						}
                        //----------------------------------------
                        //  作成した35mm換算焦点距離情報を Exif に追加する
                        //----------------------------------------
						PropItem.Id = 0xA405;
						PropItem.Type = 0x3;	// 16bit unsigned data
						// The equivalent focal length is focal length times the crop factor, rounded
						// and split into low and high bytes. Example 11.7 * 1.5 = 17.55 rounds to 18,
						// so the low byte is 18 and the high byte is 0.
						F35 = System.Math.Round(FocalLength * magnification);
						PropItem.Value = new byte[2];
						PropItem.Value[0] = (byte)F35;
						PropItem.Value[1] = (byte)(F35 / 256);
						PropItem.Len = 2;
                        myPict.SetPropertyItem(PropItem);
						Console.WriteLine("  35mm換算焦点距離 {0} を書き込みました", F35 );
                        updated_picture = 1;
                    }
                    else
                    {
                        //----------------------------------------
                        //  35mm換算焦点距離を書き込まない場合
                        //----------------------------------------
                        Console.WriteLine("  35mm換算焦点距離の書き込みをスキップしました");
                    }
				}
				else
				{


                    //------------------------------------------------------
                    //  35mm換算焦点距離情報が jpeg 画像に含まれる、または焦点距離がない場合。
                    //  一応表示して終わり。
                    //------------------------------------------------------
					Console.WriteLine("  35mm換算焦点距離はすでに存在します");
				}
			}





            //---------------------------------------------------------
            // Exifを書き込んだファイルの保存
            //---------------------------------------------------------
            if (updated_picture == 1)
            {
                int    pos;
                string NewName;



                //---------------------------------------------------------
                //  元ファイルと違う ファイル名を用意して、保存する
                //---------------------------------------------------------
                NewName = file[ia];
                // The temporary name inserts $ before the last dot, or appends it when there is no
                // dot. Example: D:\DATA\a.jpg becomes D:\DATA\a$.jpg.
                pos = NewName.LastIndexOf(".");
                if (pos == -1)
                {
                    pos = NewName.Length;
                }
                NewName = NewName.Insert(pos, "$");
                // If that name is already taken, the original file stays untouched and the
                // in-memory edits are discarded along with the bitmap.
                if (File.Exists(NewName))
                {
                    Console.WriteLine("  【エラー】一時ファイルの作成で失敗しました");
                    myPict.Dispose();
                }
                else
                {
                    //---------------------------------------------------------
                    //  一時ファイルに保存して、ビットマップを解放する
                    //---------------------------------------------------------
                    myPict.Save(NewName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    // A Bitmap keeps its source file open until it is disposed, so disposing here
                    // is what lets File.Delete remove the original. Save re-encodes the pixels as
                    // JPEG.
                    myPict.Dispose();


                    //---------------------------------------------------------
                    //  元の画像ファイルの削除を 3回まで試す
                    //  ※ 削除できたら 一時ファイルをリネームして終了する
                    //---------------------------------------------------------
		            for(RetryCnt=0; RetryCnt<WRITE_PICTURE_RETRY_MAX; RetryCnt++)
			        {
                        // File.Delete does not throw when the file is already gone, and
                        // File.Exists confirms the result before the rename.
                        File.Delete(file[ia]);

                        if(!File.Exists(file[ia]) )
                        {
                            // The rename puts the new file under the original name; the new file
                            // never shares a name with the original while both exist.
                            File.Move(NewName, file[ia]);
                            Console.WriteLine("  最終保存が完了しました");
                            break;
                        }
                        else
                        {
                            // After the last failed attempt the error is printed, and the $ file
                            // stays on disk holding the updated image.
                            if(RetryCnt == (WRITE_PICTURE_RETRY_MAX-1))
                            {
											Console.WriteLine("  【エラー】最終保存で失敗しました");
                            }
                        }
                    }
                }
                Console.WriteLine("");
            }
            else
            {
                //---------------------------------------------------------
                //  ビットマップを解放する
                //---------------------------------------------------------
                myPict.Dispose();
                Console.WriteLine("");
            }
        }



        // Returns 0 when no table cell changed, which includes an empty file list.
        return RetVal;
    }



    //空白文字を削除
    public class CMyString
    {
        //末尾または先頭にある空白文字をすべて削除する
        public static void RemoveBlank(ref string str)
        {
            int pos;

            //先頭にある空白文字を削除 先頭に来るときは順方向で削除していって問題ない
            for (pos = 0; pos < str.Length && str[pos] == ' '; pos++)
            {
                // Removing at pos shifts the next character into pos, so pos-- cancels the loop's
                // increment and the same index is tested again. Example: "  ab" loses a space at
                // index 0 twice and becomes "ab". Only spaces count here, not tabs.
                str = str.Remove(pos, 1);
                pos--;
            }

            //末尾にある空白文字を削除  末尾は逆方向で削除していかないと速度的に無駄
            for (pos = str.Length - 1; pos >= 0 && (str[pos] == ' ' || str[pos] == '\n'); pos--)
            {
                // Trailing spaces and line feeds are removed working back from the end; for
                // example, "ab \n" becomes "ab". A string of only spaces is already empty after
                // the first loop, which Main's input loop relies on.
                str = str.Remove(pos, 1);
            }
        }
    }
    }
}
