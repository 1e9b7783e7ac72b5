/*
 * Copies the embedded Master.xml resource, line by line, into Master.xml inside the 魔法陣 folder
 * under the common application data folder, overwriting any existing copy. Before copying, it
 * refuses to run from a UNC, network or unknown drive, and it requires that folder to exist and be
 * writable. Each failed check shows an error box and returns. The completion box appears only
 * after the finally block has closed all four streams.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace CopyMaster
{
    class Program
    {
        public const string VERSION = "62.0";

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // These are declared outside the try so that the finally block can close whichever of
            // them were opened before a failure.
            Stream stream           = null;
            StreamReader streamReader = null;
            FileStream fileStream   = null;
            StreamWriter streamWriter = null;
            string readData = string.Empty;
            string masterPath = string.Empty;
            string masterFile = string.Empty;

            try
            {
				try
				{
					// DriveInfo is built from only the first character of the startup path; if
					// that throws, the catch below shows the same error.
					DriveInfo drive = new DriveInfo(Application.StartupPath[0].ToString());
					if (Application.StartupPath[0] == '\\' 
                        || drive.DriveType == DriveType.Network 
                        || drive.DriveType == DriveType.NoRootDirectory
                        || drive.DriveType == DriveType.Unknown)
					{
						MessageBox.Show("ローカルにファイルをコピーして実行してください", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
				}
				catch (Exception)
				{
					MessageBox.Show("ローカルにファイルをコピーして実行してください", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				masterPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                masterPath = Path.Combine(masterPath, "魔法陣");
                masterFile = Path.Combine(masterPath, "Master.xml");

                // 魔法陣がねぇよ
				var mahoujin = new DirectoryInfo(masterPath);
                if (!mahoujin.Exists)
                {
					MessageBox.Show("魔法陣共通フォルダが存在しません", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

				// ファイルの書き込み権限確認
				try
				{
					// Creating and deleting a probe file checks write access first, so a
					// permission problem is reported before Master.xml is truncated.
					File.Create(Path.Combine(masterPath, "mahoujin.tmp")).Close();
					File.Delete(Path.Combine(masterPath, "mahoujin.tmp"));
				}
				catch
				{
					MessageBox.Show("魔法陣共通フォルダへの書き込み権限がありません", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// If the resource is missing, this returns null, the StreamReader constructor
				// throws, and the outer catch shows its message.
				stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CopyMaster.Master.xml");
                streamReader = new StreamReader(stream, System.Text.Encoding.GetEncoding("utf-8"));
                // FileMode.Create truncates an existing Master.xml, so an error inside the loop
                // leaves a partial file.
                fileStream = new FileStream(masterFile, FileMode.Create);
                streamWriter = new StreamWriter(fileStream);
                // ReadLine strips line endings and WriteLine adds the writer's default newline, so
                // the line endings in the output can differ from the resource.
                while ((readData = streamReader.ReadLine()) != null)
                {
                    streamWriter.WriteLine(readData);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                if (streamReader != null)
                    streamReader.Close();

                if (stream != null)
                    stream.Close();

                // Closing the writer flushes its buffer, and without that the end of the copied
                // file could be lost.
                if (streamWriter != null)
                    streamWriter.Close();

                if (fileStream != null)
                    fileStream.Close();
            }

            MessageBox.Show("マスターファイルを更新しました", "完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
