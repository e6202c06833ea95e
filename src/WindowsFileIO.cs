/*
 * Wraps Windows Forms dialogs to read an image as raw bytes, extract one embedded text line from
 * an SVG file, and save text under a chosen name. Each method blocks on its dialog and does
 * nothing further if it is cancelled.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

public class WindowsFileIO
{
    public byte[] GetImageData()
    {
        var ofd = new System.Windows.Forms.OpenFileDialog();
        ofd.Filter = "Image File(*.jpg,*.png)|*.jpg;*.png;";

        if (ofd.ShowDialog() == DialogResult.OK)
        {
            return File.ReadAllBytes(ofd.FileName);
        }
        // Null means the dialog was cancelled.
        return null;
    }

    //OpenFile
    public bool LoadSvgFile(out string svgc)
    {
        svgc = "";
        bool ret = false;

        OpenFileDialog ofd = new OpenFileDialog();
        //.svgファイルでフィルタリング
        ofd.Filter = "data files (*.svg)|*.svg";
        ofd.Title = "Load";

        if (ofd.ShowDialog() == DialogResult.OK)
        {
            ret = true;

            StreamReader sr = new StreamReader(ofd.FileName);
            var fileText = sr.ReadToEnd();
            sr.Close();


            // The marker must occur exactly once, and the text after it must split on CRLF into
            // exactly four pieces, for example an empty piece, the data line, a closing line and a
            // trailing empty piece. The second piece is returned. Otherwise svgc stays empty while
            // the result is still true, because true only means a file was picked.
            var splArr = fileText.Split(new string[] { "<!--svgc" }, System.StringSplitOptions.None);

            if (splArr.Count() == 2)
            {
                splArr = splArr[1].Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
                if (splArr.Count() == 4)
                {
                    svgc = splArr[1];
                }
            }
        }

        return ret;
    }

    public void SaveTextFile(string fileExtension, string fileText)
    {
        System.DateTime dt = System.DateTime.Now;

        System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
        sfd.Title = "Save";
        sfd.AddExtension = true;

        sfd.Filter = "file (*." + fileExtension + ")|*." + fileExtension;
        // The default name is the current time as yyyyMMddHHmmss. ChangeExtension forces the given
        // extension even if another one was typed.
        sfd.FileName = dt.ToString("yyyyMMddHHmmss");

        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            StreamWriter sw = new StreamWriter(Path.ChangeExtension(sfd.FileName, "." + fileExtension));
            sw.Write(fileText);
            sw.Flush();
            sw.Close();
        }
    }
}
