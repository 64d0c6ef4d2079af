/*
 * Buffers log messages in fixed-size circular character buffers and writes them to one log file
 * from a background thread. Log echoes to the console and, once OnApplicationStart has started the
 * writer thread, appends the message and a newline to the info buffer under its lock. Every 50
 * milliseconds OutputLogMsg drains the four buffers through WriteLogFile, which appends the
 * pending text to the file set by SetLogFile. Without a log file the pending text is dropped, and
 * before OnApplicationStart nothing is buffered.
 */
using System;
using System.Text;
using System.IO;

namespace ZenneLix
{
    // 日志类
    public class LogUtil
    {
        /// <summary>
        /// Each buffer holds one character less than this, because start == end means empty and one
        /// slot is always left free.
        /// </summary>
        static private int bufferLen = 2 * 1024 * 1024 + 8192; //日志缓冲区大小等于2M+8K
        static private char[] infomsgBuffer = new char[bufferLen];
        static private char[] perfmsgBuffer = new char[bufferLen];
        static private char[] errmsgBuffer = new char[bufferLen];
        static private char[] acctmsgBuffer = new char[bufferLen];
        static private object infomsgLock = new object();  //记录日志时作锁用
        static private object perfmsgLock = new object();  //记录日志时作锁用
        static private object errmsgLock = new object();  //记录日志时作锁用
        static private object acctmsgLock = new object();  //记录日志时作锁用
        /// <summary>
        /// For each buffer, start is where the writer thread reads next and end is where Log writes
        /// next. The text between them, wrapping past the end of the array, is pending.
        /// </summary>
        static private int errStart = 0;
        static private int errEnd = 0;
        static private int infoStart = 0;
        static private int infoEnd = 0;
        static private int perfStart = 0;
        static private int perfEnd = 0;
        static private int acctStart = 0;
        static private int acctEnd = 0;
        static private object syncRoot = new object();
        static public System.Threading.Thread thOutputLogMsg = null;
        static public bool isLogStarted = false;

        static private string logfile = null;

        static public void SetLogFile(string _logfile)
        {
            logfile = _logfile;
        }

        /// <summary>
        /// With showOnConsole false, the message still goes to the console when no log file is set,
        /// but only after logging has started.
        /// </summary>
        static public void Log(string msg, bool showOnConsole = true)
        {
            bool isShowed = false;
            if (showOnConsole)
            {
                Console.WriteLine(msg);
                isShowed = true;
            }

            if (!isLogStarted) return;

            if ((logfile == null || logfile == "") && !isShowed)
            {
                Console.WriteLine(msg);
            }

            // Messages are cut to 8192 characters, and a failing copy is swallowed instead of
            // reaching the caller.
            int MaxLenOfMsg = 8192;
            lock (LogUtil.infomsgLock)
            {
                try
                {
                    //将信息拷贝到缓冲
                    if (msg.Length > MaxLenOfMsg)
                        msg = msg.Substring(0, MaxLenOfMsg);
                    CopyStringToCharArr(msg, infomsgBuffer, ref infoStart, ref infoEnd);
                }
                catch
                {
                }
            }//end lock
        }

        static public void Log(Exception e)
        {
            Log(e.Message + " " + e.StackTrace, true);
        }

        /// <summary>
        /// Appends msg and a trailing newline at end, advancing end past them; start is only read.
        /// For example, "abc" with enough room gives len 4: a, b and c go to end through end+2, the
        /// newline to end+3, and end moves on four slots. When the buffer is full, the loop stops
        /// and the rest of the message is dropped.
        /// </summary>
        static private void CopyStringToCharArr(string msg, char[] arr, ref int start, ref int end)
        {
            if (msg == null || msg == "") return;

            int copied = 0;
            do
            {
                int LocalStart = start; //thread unsafe
                int LocalEnd = end; //thread unsafe
                // Free room is the distance from end forward to start, less the slot kept free.
                // For example, start 5 and end 5 give the whole array minus one.
                int space = LocalStart - LocalEnd;
                if (space <= 0)
                    space += arr.Length;
                space--; //预留一个字符的位置
                if (space <= 0)
                {
                    break;
                }

                // The +1 counts the newline. When room is short, len is cut, the last slot written
                // takes the next message character instead, and the loop repeats while message
                // characters remain.
                int len = msg.Length + 1 - copied;
                if (len > space) // 2020-11-22增大此处长度，赦免换行符
                    len = space;

                int index = 0;
                int i = 0;
                for (i = 0; i < len - 1; i++)
                {
                    index = (LocalEnd + i) % arr.Length;
                    if (index >= arr.Length)
                        index = 0;
                    arr[index] = msg[copied + i];
                }
                if ((copied + i) < msg.Length) //还剩一个字符
                {
                    index = (LocalEnd + i) % arr.Length;
                    if (index >= arr.Length)
                        index = 0;
                    arr[index] = msg[copied + i];
                }
                else
                {
                    index = (LocalEnd + i) % arr.Length;
                    if (index >= arr.Length)
                        index = 0;
                    arr[index] = '\n';
                }

                copied += len;

                // end moves past the last slot written, wrapping to zero at the end of the array.
                end = (index + 1) % arr.Length;

            }
            while (copied < msg.Length);

            return;
        }

        /// <summary>
        /// Starts the writer thread once; as a background thread, it does not keep the process
        /// alive after the main program ends.
        /// </summary>
        static public void OnApplicationStart()
        {
            if (!isLogStarted)
            {
                isLogStarted = true;

                //启动输出日志信息的线程
                thOutputLogMsg = new System.Threading.Thread(OutputLogMsg);
                thOutputLogMsg.IsBackground = true;
                thOutputLogMsg.Start();
            }
        }

        static private void OutputLogMsg()
        {
            // The loop runs only on the thread stored in thOutputLogMsg.
            while (thOutputLogMsg.ManagedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId
                    || thOutputLogMsg == null)
            {
                try
                {
                    // This 50 ms sleep sets how often buffered text reaches the file.
                    System.Threading.Thread.Sleep(new TimeSpan(50 * System.TimeSpan.TicksPerMillisecond));

                    //写入常规信息日志
                    WriteLogFile(0, infomsgBuffer, ref infoStart, ref infoEnd);

                    // 写入性能信息日志
                    WriteLogFile(1, perfmsgBuffer, ref perfStart, ref perfEnd);

                    // 写入错误信息日志
                    WriteLogFile(2, errmsgBuffer, ref errStart, ref errEnd);

                    // IDs 0 to 3 go to GetLogFile, which ignores them, so all four buffers are
                    // written to the same file.
                    WriteLogFile(3, acctmsgBuffer, ref acctStart, ref acctEnd);
                }
                catch (Exception ex)
                {
                    // A thread-abort message, on the exception or any inner one, ends the loop;
                    // the search text without its first letter matches both "Thread" and "thread".
                    // Any other failure is ignored, and the loop sleeps and tries again.
                    if (ex.Message.IndexOf("hread was being aborted") >= 0) break;

                    bool isAborted = false;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                        if (ex.Message.IndexOf("hread was being aborted") >= 0)
                        {
                            isAborted = true;
                            break;
                        }
                    }

                    if (isAborted) break;
                }
            }
        }

        static public string GetLogFile(int logFileID)
        {
            if (string.IsNullOrEmpty(logfile))
                return "";
            return logfile;
        }

        /// <summary>
        /// Takes a snapshot of start and end, writes the text between them as one entry, then moves
        /// start to the snapshot end. Text that Log adds in the meantime waits for the next pass.
        /// </summary>
        static public void WriteLogFile(int logFileID, char[] arr, ref int start, ref int end)
        {
            //翻出需要写到磁盘的日志
            int LocalStart = start;
            int LocalEnd = end;
            if (LocalStart == LocalEnd)
                return;
            string LocalLogFile = GetLogFile(logFileID);

            StringBuilder sb = new StringBuilder();
            // When the pending text wraps, it is read in two pieces; with a 10-slot array, start 8
            // and end 3 give slots 8 and 9, then 0 to 2.
            if (LocalStart < LocalEnd)
                sb = sb.Append(arr, LocalStart, LocalEnd - LocalStart);
            else
            {
                sb = sb.Append(arr, LocalStart, arr.Length - LocalStart);
                if (LocalEnd > 0)
                    sb = sb.Append(arr, 0, LocalEnd);
            }

            string LocalSafeContent = sb.ToString(); //这类能够解决异步问题
            if (LocalLogFile != null && LocalLogFile != "")
            {
                FileStream fs = null;
                StreamWriter sw = null;

                try
                {
                    fs = new FileStream(LocalLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    sw = new StreamWriter(fs, Encoding.UTF8);
                    string datestr = DateTime.Now.ToString();
                    if (datestr == null) datestr = "";
                    // The whole batch gets one timestamp, and because every message already ends
                    // in a newline, WriteLine leaves an empty line after the batch.
                    sw.WriteLine(datestr + " - " + LocalSafeContent);
                    if (sw != null)
                    {
                        sw.Flush();
                        sw.Close();
                        sw = null;
                    }

                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                }
                catch (Exception ex1)
                {
                    // If the file is missing after a failed write, its parent folder is created so
                    // a later pass can write; this batch is still dropped.
                    if (!File.Exists(LocalLogFile))
                    {
                        //指定的路径不存在
                        Directory.CreateDirectory(FileSystemUtil.GetParentFolder(LocalLogFile));
                    }

                    string msg = ex1.Message + ex1.StackTrace;

                    try
                    {
                        if (sw != null)
                        {
                            sw.Flush();
                            sw.Close();
                            sw = null;
                        }

                        if (fs != null)
                        {
                            fs.Close();
                            fs = null;
                        }

                    }
                    catch
                    {
                    }
                }
                // start advances even after a failed write, so a batch is written at most once.
                start = LocalEnd;
            } //end if
            else
            {
                // Without a log file the pending text is discarded, which keeps the buffer from
                // filling up.
                start = LocalEnd;
            }
        }

        /// <summary>
        /// Returns one line per frame that has a line number, giving its method, file and line;
        /// line numbers need debug symbols.
        /// </summary>
        static public string GetCallStack()
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
            StringBuilder sb = new StringBuilder();
            string innerLineFeed = "";

            // Frames 0 and 1 are GetCallStack and its caller, so the listing starts at the
            // caller's caller.
            for (int i = 2; i < st.FrameCount; i++)
            {
                System.Diagnostics.StackFrame sf = st.GetFrame(i);
                if (sf.GetFileLineNumber() > 0)
                {
                    sb.Append(innerLineFeed + " Method: " + sf.GetMethod());
                    sb.Append(innerLineFeed + " File: " + sf.GetFileName());
                    sb.Append(innerLineFeed + " Line Number: " + sf.GetFileLineNumber() + "\n");
                }
            }

            return sb.ToString();
        }

    }
}
