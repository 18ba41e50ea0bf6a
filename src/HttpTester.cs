/*
Class for Http Library testing
*/

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Amib.Threading;
using EvdaFen.Data;
using EvdaFen.Net.FileDownloader;
using UnityEngine;

/// <summary>
/// Unity component whose context-menu entries run manual experiments against an HTTP download
/// library and SmartThreadPool. These cover blocking and coroutine-driven downloads into
/// MemoryStreams, a public-IP-to-country lookup in SQLite, and queue, cancel and shutdown tests on
/// a second pool. Results go only to the Unity log or Console.
/// </summary>
public class HttpTester : MonoBehaviour
{

    public Material TargetMaterial;

    /// <summary>
    /// Both pools are created lazily. _stp backs STP for download work; _stp2 backs STP2 for the
    /// queue and abort tests, and STPAbort resets it to null so that STPToggle can tell whether a
    /// run is active.
    /// </summary>
    private SmartThreadPool _stp = null;
    private SmartThreadPool _stp2 = null;
    /// <summary>
    /// Handles of the last batch queued through workgroup. Each queueing method clears the list,
    /// and STPAbort uses it to cancel and wait on the items.
    /// </summary>
    List<IWorkItemResult> Work = new List<IWorkItemResult>();

    bool Aborting = false;
    object AbortLock = new object();
    /// <summary>
    /// The most recent group created on STP2 with concurrency 4. Each queueing method replaces it,
    /// so STPAbort only reaches the group created last.
    /// </summary>
    IWorkItemsGroup workgroup;

    //Testing STP
    private SmartThreadPool STP
    {
        get
        {
            // The pool is built on first access with 1 to 4 worker threads at lowest priority.
            // IdleTimeout is in milliseconds, so workers above the minimum exit after 10 seconds
            // idle. Exceptions escaping work items are sent to Unity's log.
            if (_stp == null)
            {
                STPStartInfo info = new STPStartInfo();
                info.IdleTimeout = 10000;
                info.MaxWorkerThreads = 4;
                info.MinWorkerThreads = 1;
                info.ThreadPriority = System.Threading.ThreadPriority.Lowest;
                _stp = new SmartThreadPool(info);
                _stp.ExceptionDelegate += UnityEngine.Debug.LogException;
            }
            return _stp;
        }
    }


    private SmartThreadPool STP2
    {
        get
        {
            // Configured like STP but as a separate instance, so cancelling and shutting it down
            // in STPAbort leaves work on STP untouched.
            if (_stp2 == null)
            {
                STPStartInfo info = new STPStartInfo();
                info.IdleTimeout = 10000;
                info.MaxWorkerThreads = 4;
                info.MinWorkerThreads = 1;
                info.ThreadPriority = System.Threading.ThreadPriority.Lowest;
                _stp2 = new SmartThreadPool(info);
                _stp2.ExceptionDelegate += UnityEngine.Debug.LogException;
            }
            return _stp2;
        }
    }

    public void InitAmiThreading()
    {
    }





    #region Other

    void Start()
    {

    }
    void Update()
    {

    }

    #endregion

    /// <summary>
    /// Queues ten work items on STP, each running AsyncHttpRequest.Main(null). STP has at most four
    /// workers, so at most four requests run at once while the rest wait in the queue. Nothing
    /// waits on jobresult, so the method returns right after queueing.
    /// </summary>
    [ContextMenu("TestTaskWaitSystem")]
    public void TestTaskWaitSystem()
    {
        UnityEngine.Debug.Log("Starting");
        int taskcount = 10;
        IWorkItemResult[] jobresult = new IWorkItemResult[taskcount];
        for (int i = 0; i < taskcount; i++)
        {
            int a = i;

            IWorkItemResult item1 = STP.QueueWorkItem(() =>
             {
                 Stopwatch sw = new Stopwatch();
                 sw.Start();
                 Http.AsyncHttpRequest req = new Http.AsyncHttpRequest();

                 req.Main(null);
                 sw.Stop();
             }
            );

            jobresult[i] = item1;

        }
    }


    /// <summary>
    /// Runs the same request synchronously on the calling thread, which is the Unity main thread
    /// when invoked from the context menu. It logs elapsed ticks and milliseconds.
    /// </summary>
    [ContextMenu("TestOne")]
    public void TestOne()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        Http.AsyncHttpRequest req = new Http.AsyncHttpRequest();

        req.Main(null);
        sw.Stop();
        UnityEngine.Debug.Log("Done:" + sw.ElapsedTicks + ":" + sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Test for getting global IP
    /// </summary>
    [ContextMenu("Test GlobalIP")]
    public void GetGlobalIP()
    {
        // Fetches the public IP as plain text from an external HTTP service, converts it to an
        // unsigned integer, then finds the Country row whose integer range contains it.
        Http.Request request = null;

        uint Address = 0;

        Country MyCountry;

        long Elapsed1 = 0;

        Stopwatch sw2 = new Stopwatch();
        sw2.Start();
        using (MemoryStream m = new MemoryStream())
        {
            request = new Http.Request("GET", "http://icanhazip.com/");
            request.acceptGzip = false;
            request.OutputStream = m;
            request.Send();
            // Polls every millisecond until the request finishes, blocking the calling thread for
            // the whole network round trip.
            while (request.isDone == false)
            {
                Thread.Sleep(1);
            }

            // Elapsed1 captures only the network time, taken before parsing and the database
            // query, so it can be compared with the final total.
            Elapsed1 = sw2.ElapsedMilliseconds;
            var buffer = m.ToArray();
            //Extract the IP
            string output = System.Text.Encoding.ASCII.GetString(buffer);
            // Trim strips surrounding whitespace, such as a trailing newline in the body, before
            // parsing. IPAddress.Parse throws FormatException if the remaining text is not an
            // address.
            output = output.Trim();
            var ip = System.Net.IPAddress.Parse(output);
            var address = ip.GetAddressBytes();
            Array.Reverse(address);
            Address = BitConverter.ToUInt32(address, 0);

            //Search from our database
            SQLite.ISQLiteConnection conn = null;
            // A relative path, so it resolves against the process working directory. The Create
            // flag means a missing file is created empty instead of failing to open.
            string path = "LocalData/SecureDocuments/geocountry.db";

            SQLite.SQLiteOpenFlags flags = (SQLite.SQLiteOpenFlags)0;
            flags = SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.FullMutex;

            conn = new SQLite.SQLiteConnection(path, flags, false);
            // The predicate becomes an inclusive range test on the integer columns. First throws
            // if no row matches, so MyCountry is definitely assigned whenever control reaches the
            // log below. The stored bounds must use the same byte order as Address.
            MyCountry = conn.Table<Country>().Where(x => Address >= x.StartIP_Int && Address <= x.EndIP_Int).First();

        }
        sw2.Stop();
        UnityEngine.Debug.Log("Time:" + sw2.ElapsedMilliseconds);
        UnityEngine.Debug.Log("Elapsed1:" + Elapsed1);
        UnityEngine.Debug.Log("Your global country:" + MyCountry.ShortCode + ":" + MyCountry.LongCode);




    }

    [ContextMenu("Toggle Network status")]
    public void ToggleNetworkStatus()
    {


    }


    #region Http Tests

    /// <summary>
    /// Queues one download on STP, then blocks the caller in GetResult until that work item
    /// finishes, and logs how long the wait lasted.
    /// </summary>
    [ContextMenu("Test HttpFile Request")]
    public void TestHttpFileRequest()
    {

        IWorkItemResult wi = STP.QueueWorkItem(() =>
        {
            string PathToDownload = "http://www.texturesite.example/images/download/tex/synth/synth02.jpg";
            long Elapsed1 = 0;
            long Elapsed2 = 0;
            Stopwatch sw2 = new Stopwatch();
            sw2.Start();

            // Each assignment overwrites the previous one, so only the last URL is downloaded.
            PathToDownload = "http://ugc.gamehost.example/omg/contest_acp/20723/user_1035_.jpg";
            PathToDownload = "http://www.fractalsite.example/fractals/fractals/08/Fireworks.jpg";
            MemoryStream m = new MemoryStream();
            HTTPRequestFileDownloader hdl = new HTTPRequestFileDownloader(PathToDownload, m);
            hdl.OnError += Http_OnError;
            hdl.OnComplete += Http_OnComplete;
            hdl.Download();
            // Elapsed1 is read right after Download returns. Elapsed2 stays 0, and m.Length
            // reports the bytes written into the stream.
            Elapsed1 = sw2.ElapsedMilliseconds;

            sw2.Stop();

            UnityEngine.Debug.Log("sw:" + sw2.ElapsedMilliseconds + ":" + Elapsed1 + ":" + Elapsed2 + ":" + m.Length);

        });
        Stopwatch sw = new Stopwatch();
        sw.Start();
        wi.GetResult();
        sw.Stop();
        UnityEngine.Debug.Log("Done waiting!:" + sw.ElapsedMilliseconds);

    }

    /// <summary>
    /// Logs completion. It runs on whatever thread the downloader raises the event on.
    /// </summary>
    private void Http_OnComplete(IFileDownloader obj)
    {
        UnityEngine.Debug.Log("http Filedownloader onComplete");
    }

    /// <summary>
    /// Logs the exception passed with the error event.
    /// </summary>
    private void Http_OnError(IFileDownloader arg1, Exception arg2)
    {
        UnityEngine.Debug.Log("http Filedownloader onError:" + arg2);
    }

    /// <summary>
    /// Downloads one URL in repeated attempts, each queued on STP and awaited with GetResult. It
    /// stops after an attempt without error, after the shared Retry count reaches 0, or when the
    /// stream length equals the reported total. The same MemoryStream is passed to every attempt
    /// and never reset between them.
    /// </summary>
    [ContextMenu("Test memory stream continuation")]
    public void DLWithContinuation()
    {
        string PathToDownload = "http://www.fractalsite.example/fractals/fractals/08/Fireworks.jpg";
        PathToDownload = "http://ugc.gamehost.example/omg/contest_acp/20723/user_1035_.jpg";
        PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/animation-1.bun";
        // Only this last assignment is used.
        PathToDownload = "http://acp.gamehost.example:10001/Download/omg/bundles/2.99/e26a7604/animation-1.bun";
        MemoryStream ms = new MemoryStream();
        bool breakout = false;

        int Retry = 30;

        UnityEngine.Debug.Log("DL with continuation");
        while (!breakout)
        {
            bool Error = false;
            HTTPRequestFileDownloader filedownloader = new HTTPRequestFileDownloader(PathToDownload, ms);
            // 131072 bytes is 128 KiB.
            filedownloader.BufferSize = 131072;
            // The anonymous handlers capture Retry, Error and ms as shared variables. Changes made
            // on the pool thread are therefore visible here once GetResult returns.
            filedownloader.OnComplete += delegate (IFileDownloader theobj)
            {
                UnityEngine.Debug.Log("OnComplete:" + Retry + ":" + ms.Length);
            };

            filedownloader.OnError += delegate (IFileDownloader theobj, Exception exc)
            {
                UnityEngine.Debug.Log("OnError:" + ms.Length);
                Error = true;
                Retry--;
            };

            filedownloader.OnProgressChanged += delegate (IFileDownloader theobj)
            {
                UnityEngine.Debug.Log("On Progress:" + theobj.Progress);
                UnityEngine.Debug.Log("On Progress(Bytes):" + theobj.DownloadedLength + "/" + theobj.TotalLength);
            };
            var res = STP.QueueWorkItem(() =>
            {
                filedownloader.Download();
            });
            res.GetResult();
            UnityEngine.Debug.Log("Content length:" + filedownloader.TotalLength);
            // Worked case: thirty consecutive error events take Retry from 30 to 0 and end the
            // loop. An attempt with no error ends it immediately.
            if (!Error || Retry == 0)
                breakout = true;

            // Matching lengths also end the loop, even when this attempt raised an error.
            if (ms.Length == filedownloader.TotalLength)
                break;
            else
            {
                UnityEngine.Debug.Log(ms.Length + ":" + filedownloader.TotalLength);
            }

        }
        UnityEngine.Debug.Log("Finally done!!!:" + Retry + ":" + ms.Length);



    }


    /// <summary>
    /// Coroutine that downloads 14 bundles in sequence (8 animation, 6 boutique). Each download
    /// runs on STP while the coroutine yields one frame at a time, so the main thread keeps
    /// running. It reports throughput at the end.
    /// </summary>
    IEnumerator DLCoroutine_Performance()
    {

        string PathToDownload = "http://www.fractalsite.example/fractals/fractals/08/Fireworks.jpg";
        PathToDownload = "http://ugc.gamehost.example/omg/contest_acp/20723/user_1035_.jpg";
        PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/animation-1.bun";


        List<string> Paths = new List<string>();
        // Builds the 14 URLs from one shared base path plus a numbered file name.
        for (int i = 1; i <= 8; i++)
        {

            string a = "animation-" + i.ToString() + ".bun";
            PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/";
            Paths.Add(PathToDownload + a);


        }
        for (int j = 1; j <= 6; j++)
        {
            string b = "boutique-assetbundles-" + j.ToString() + "-ggl.bun";
            PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/";
            Paths.Add(PathToDownload + b);
        }


        MemoryStream ms = new MemoryStream();
        bool breakout = false;
        int Retry = 30;
        int count = 0;
        long TotalDownloaded = 0;

        Stopwatch sw = new Stopwatch();
        sw.Start();
        while (!breakout)
        {
            bool Error = false;
            HTTPRequestFileDownloader httpfiledownloader = new HTTPRequestFileDownloader(Paths[count], ms);
            httpfiledownloader.OnComplete += delegate (IFileDownloader theobj)
            {
            };

            httpfiledownloader.OnError += delegate (IFileDownloader theobj, Exception exc)
            {
                Error = true;
                Retry--;
            };

            var res = STP.QueueWorkItem(() =>
            {
                httpfiledownloader.Download();
            });

            // yield return null resumes on the next frame, so the work item's state is checked
            // once per frame.
            while (!res.IsCompleted && !res.IsCanceled)
            {
                yield return null;
            }

            // Moves to the next file after a clean download or when Retry is exactly 0. Retry is
            // shared by all files rather than reset per file.
            if (!Error || Retry == 0)
            {
                count++;
                TotalDownloaded += ms.Length;
                // Clearing the stream makes each file's bytes count once in TotalDownloaded, and
                // the next file starts at offset 0.
                ms.SetLength(0);
                if (count >= Paths.Count)
                {
                    breakout = true;
                }

            }
            // Any status from 300 to 599, redirects included, ends the whole run.
            if (httpfiledownloader.HTTPStatusCode >= 300 && httpfiledownloader.HTTPStatusCode <= 599)
            {
                UnityEngine.Debug.Log("WE have an error!!!!:" + httpfiledownloader.HTTPStatusCode);
                break;
            }

        }
        sw.Stop();
        // Decimal megabytes per second. Example: 50,000,000 bytes in 10,000 ms gives 50 / 10 = 5
        // MB/s.
        float MBs = (TotalDownloaded / 1000000f) / (sw.ElapsedMilliseconds / 1000f);
        UnityEngine.Debug.Log("Old:" + sw.ElapsedMilliseconds + ":" + TotalDownloaded + ":" + MBs);
        

    }


    /// <summary>
    /// Single-file form of the coroutine retry loop, with diagnostic logging in the handlers.
    /// </summary>
    IEnumerator DLCoroutine()
    {

        string PathToDownload = "http://www.fractalsite.example/fractals/fractals/08/Fireworks.jpg";
        PathToDownload = "http://ugc.gamehost.example/omg/contest_acp/20723/user_1035_.jpg";
        PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/animation-1.bun";
        MemoryStream ms = new MemoryStream();
        bool breakout = false;

        int Retry = 30;
        while (!breakout)
        {
            bool Error = false;
            HTTPRequestFileDownloader httpfiledownloader = new HTTPRequestFileDownloader(PathToDownload, ms);
            httpfiledownloader.OnComplete += delegate (IFileDownloader theobj)
            {
                UnityEngine.Debug.Log("OnComplete:" + Retry + ":" + ms.Length);
            };

            httpfiledownloader.OnError += delegate (IFileDownloader theobj, Exception exc)
            {
                UnityEngine.Debug.Log("OnError:" + ms.Length + ":" + exc);
                Error = true;
                Retry--;
            };

            var res = STP.QueueWorkItem(() =>
            {
                httpfiledownloader.Download();
            });

            while (!res.IsCompleted && !res.IsCanceled)
            {
                yield return null;
            }
            UnityEngine.Debug.Log("Content length:" + httpfiledownloader.TotalLength);
            if (!Error || Retry == 0)
                breakout = true;

            // Requiring TotalLength > 0 stops an empty stream with a zero reported total from
            // counting as complete.
            if (ms.Length == httpfiledownloader.TotalLength && httpfiledownloader.TotalLength > 0)
                break;
            else
            {
                UnityEngine.Debug.Log(ms.Length + ":" + httpfiledownloader.TotalLength);
                // A 3xx to 5xx status stops retrying, because a new attempt would get the same
                // reply.
                if (httpfiledownloader.HTTPStatusCode >= 300 && httpfiledownloader.HTTPStatusCode <= 599)
                {
                    UnityEngine.Debug.Log("WE have an error!!!!:" + httpfiledownloader.HTTPStatusCode);
                    break;
                }
            }

        }
        UnityEngine.Debug.Log("Finally done!!!:" + Retry + ":" + ms.Length);



    }
    /// <summary>
    /// StartCoroutine ties the coroutine to this component, and Unity stops it if the GameObject is
    /// deactivated or destroyed.
    /// </summary>
    [ContextMenu("DL using coroutine")]
    public void DLUsingCoroutine()
    {
        StartCoroutine(DLCoroutine());
    }


    /// <summary>
    /// A plain blocking method, not a coroutine. It reuses one downloader for all 14 URLs in this
    /// order: SetupConnection, SetUrl, Connect once, then Execute for each URL with SetUrl between
    /// calls, and Close at the end.
    /// </summary>
    public void DLCoroutine2()
    {
        UnityEngine.Debug.Log("Executing blocking call loop");
        string PathToDownload = "http://www.fractalsite.example/fractals/fractals/08/Fireworks.jpg";
        PathToDownload = "http://ugc.gamehost.example/omg/contest_acp/20723/user_1035_.jpg";
        PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/animation-1.bun";
        MemoryStream ms = new MemoryStream();
        bool breakout = false;

        int Retry = 30;

        List<string> Paths = new List<string>();
        for (int i = 1; i <= 8; i++)
        {

            string a = "animation-" + i.ToString() + ".bun";
            PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/";
            Paths.Add(PathToDownload + a);


        }
        for (int j = 1; j <= 6; j++)
        {
            string b = "boutique-assetbundles-" + j.ToString() + "-ggl.bun";
            PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/";
            Paths.Add(PathToDownload + b);
        }


        Stopwatch sw = new Stopwatch();
        sw.Start();
        int count = 0;
        
        bool Error = false;
        HTTPRequestFileDownloader httpfiledownloader = new HTTPRequestFileDownloader();
        httpfiledownloader.OutputStream = ms;
        httpfiledownloader.OnComplete += delegate (IFileDownloader theobj)
        {
            Console.WriteLine("OnComplete:" + httpfiledownloader.Url);
        };

        // Error and Retry are set here, but the loop below never reads them, so each URL is
        // attempted exactly once.
        httpfiledownloader.OnError += delegate (IFileDownloader theobj, Exception exc)
        {
            Error = true;
            Retry--;


        };

        httpfiledownloader.OnProgressChanged += delegate (IFileDownloader theobj)
        {
            Console.WriteLine("OnProgress changed:" + theobj.Progress + ":" + theobj.Url);
        };
        httpfiledownloader.SetupConnection();
        httpfiledownloader.SetUrl(Paths[count]);
        httpfiledownloader.Connect();
        long SizeTotal = 0;
        while (true)
        {
            httpfiledownloader.Execute(false);
            // DownloadedLength is read after each Execute and summed. The stream is then cleared
            // before the next URL is set.
            SizeTotal += httpfiledownloader.DownloadedLength;
            Console.WriteLine("Done:" + count);
            count++;
            // After the 14th URL, count reaches Paths.Count and the loop exits to Close.
            if (count < Paths.Count)
            {
                ms.SetLength(0);
                httpfiledownloader.SetUrl(Paths[count]);
            }

            else
                break;

        }
        httpfiledownloader.Close();

        sw.Stop();
        // Same decimal MB/s formula as the coroutine test, for comparing the two approaches.
        float MBs = (SizeTotal / 1000000f) / (sw.ElapsedMilliseconds / 1000f);
        UnityEngine.Debug.Log("New!!!:" + sw.ElapsedMilliseconds + ":" + SizeTotal + ":" + MBs);
    }
    /// <summary>
    /// Runs DLCoroutine2 on an STP worker and blocks the calling thread until it finishes.
    /// </summary>
    [ContextMenu("Test http pipeline")]
    public void TestHttpPipeline()
    {

        SmartThreadPool og = Http.Request.SmartThreadPool;
        IWorkItemResult wi = STP.QueueWorkItem(() =>
        {
            DLCoroutine2();
        });
        UnityEngine.Debug.Log("Waiting");
        wi.GetResult();
        UnityEngine.Debug.Log("Done");
    }

    [ContextMenu("DL old perf test")]
    public void TestOldHttp()
    {
        StartCoroutine(DLCoroutine_Performance());
    }

    /// <summary>
    /// Applies the same setup order as DLCoroutine2 to one URL and runs Execute(true) on the
    /// calling thread.
    /// </summary>
    [ContextMenu("Test pipeline downloader")]
    public void TestPipelineDownloader()
    {
        string PathToDownload = String.Empty;
        PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/animation-1.bun";
        MemoryStream ms = new MemoryStream();
        HTTPRequestFileDownloader httpfiledownloader = new HTTPRequestFileDownloader();
        httpfiledownloader.OutputStream = ms;
        httpfiledownloader.OnComplete += delegate (IFileDownloader theobj)
        {
            UnityEngine.Debug.Log("HTTPFileDownloader OnComplete:" + theobj.Url);
        };

        httpfiledownloader.OnError += delegate (IFileDownloader theobj, Exception exc)
        {
            UnityEngine.Debug.Log("OnError");
        };

        httpfiledownloader.OnProgressChanged += delegate (IFileDownloader theobj)
        {
            UnityEngine.Debug.Log("HTTPFileDownloader OnProgress:" + theobj.Progress);
        };
        httpfiledownloader.SetupConnection();
        httpfiledownloader.SetUrl(PathToDownload);
        httpfiledownloader.Connect();
        httpfiledownloader.Execute(true);
        UnityEngine.Debug.Log("Done Test");
    }

    /// <summary>
    /// Single blocking download meant to run as a work item queued by STPQueue_Download.
    /// </summary>
    [ContextMenu("Test pipeline downloader(Sync)")]
    public void TestPipelineDownloader_Sync()
    {
        string PathToDownload = String.Empty;
        PathToDownload = "http://bundles.gamehost.example/omg/bundles/2.63/05a4d1b0/animation-1.bun";
        MemoryStream ms = new MemoryStream();
        HTTPRequestFileDownloader httpfiledownloader = new HTTPRequestFileDownloader();
        httpfiledownloader.OutputStream = ms;
        httpfiledownloader.OnComplete += delegate (IFileDownloader theobj)
        {
            // The Color tags are Unity rich-text markup for the console.
            UnityEngine.Debug.Log("<Color=Green>HTTPFileDownloader OnComplete:" + theobj.Url + ":" + theobj.State + "</Color>");
        };

        httpfiledownloader.OnError += delegate (IFileDownloader theobj, Exception exc)
        {
            UnityEngine.Debug.Log("OnError");
        };

        // SmartThreadPool.IsWorkItemCanceled reflects the work item running on the current thread.
        // Checking it at each progress event lets a cancelled item stop its transfer through
        // theobj.Cancel instead of running to completion.
        httpfiledownloader.OnProgressChanged += delegate (IFileDownloader theobj)
        {

            //Check if thread is cancelled
            if (SmartThreadPool.IsWorkItemCanceled)
            {
                UnityEngine.Debug.Log("HTTP is cancelled:" + theobj.Progress);
                theobj.Cancel();
            }
        };
        httpfiledownloader.SetupConnection();
        httpfiledownloader.SetUrl(PathToDownload);
        httpfiledownloader.Connect();
        UnityEngine.Debug.Log("Start Downloading");
        httpfiledownloader.Execute_Blocking();
        UnityEngine.Debug.Log("Done Downloading");
    }

    [ContextMenu("Test STP Abort(Queue)")]
    public void STPQueue()
    {

        STPQueue_Download();
    }

    /// <summary>
    /// Queues 30 blocking downloads into a new STP2 group with concurrency 4, so at most four run
    /// at once. The handles are stored in Work for STPAbort.
    /// </summary>
    public void STPQueue_Download()
    {
        Aborting = false;
        workgroup = STP2.CreateWorkItemsGroup(4);
        Work.Clear();
        for (int i = 0; i < 30; i++)
        {
            Work.Add(workgroup.QueueWorkItem(() =>
            {
                this.TestPipelineDownloader_Sync();
            }
                ));
        }
    }

    /// <summary>
    /// Spins for up to 30 seconds, giving up the time slice on each pass with Sleep(0). It stops
    /// early once its work item is marked cancelled.
    /// </summary>
    public void TestLongWork()
    {

        DateTime StartTime = DateTime.Now;
        // TimeSpan(0, 0, 30) is 30 seconds.
        TimeSpan RunDuration = new TimeSpan(0, 0, 30);
        try
        {
            while (DateTime.Now - StartTime < RunDuration)
            {

                System.Threading.Thread.Sleep(0);
                if (SmartThreadPool.IsWorkItemCanceled)
                {
                    UnityEngine.Debug.Log("Cancelled");

                    break;
                }
            }

            UnityEngine.Debug.Log("Long work done");
        }
        catch (Exception exc)
        {
            UnityEngine.Debug.Log("Exception long work:" + exc.Message);
        }
    }

    /// <summary>
    /// Same queueing as STPQueue_Download, but each item runs the 30-second spin, so cancellation
    /// can be tested without network traffic.
    /// </summary>
    public void STPQueue_Alt()
    {
        Aborting = false;
        workgroup = STP2.CreateWorkItemsGroup(4);
        Work.Clear();
        for (int i = 0; i < 30; i++)
        {
            Work.Add(workgroup.QueueWorkItem(() =>
            {
                this.TestLongWork();
            }
                ));
        }
    }

    /// <summary>
    /// Tears down in order: cancel each handle without aborting execution, cancel the group with
    /// abort requested, wait for the group to go idle, cancel the pool, wait up to 30000 ms for all
    /// handles, wait up to 30000 ms for the pool to go idle, then shut it down.
    /// </summary>
    [ContextMenu("Test STP Abort(Shutdown)")]
    public void STPAbort()
    {
        for (int i = 0; i < Work.Count; i++)
        {
            // Cancel(false) only marks the item. A running item must notice through
            // IsWorkItemCanceled, as TestLongWork and the sync download do.
            Work[i].Cancel(false);
        }


        UnityEngine.Debug.Log("workgroup cancel");
        if (workgroup != null)
            workgroup.Cancel(true);

        UnityEngine.Debug.Log("workgroup wait idle");
        if (workgroup != null)
            workgroup.WaitForIdle();
        UnityEngine.Debug.Log("Starting cancel");
        STP2.Cancel(true);

        UnityEngine.Debug.Log("Waiting for all work");
        Amib.Threading.SmartThreadPool.WaitAll(Work.ToArray(), 30000, false);

        UnityEngine.Debug.Log("Waiting for idle");
        DateTime StartWait = DateTime.Now;
        if (!STP2.WaitForIdle(30000))
        {
            UnityEngine.Debug.Log("Timeout Waiting for idle");
        }
        UnityEngine.Debug.Log("Starting shutdown");
        // Shutdown without force, waiting up to 30000 ms for workers.
        STP2.Shutdown(false, 30000);

        UnityEngine.Debug.Log("Shutdown done");
        // Clearing the field makes the next STP2 access build a fresh pool and tells STPToggle
        // that no run is active.
        _stp2 = null;
    }

    /// <summary>
    /// Starts the download queue test when no STP2 pool exists, and aborts it otherwise. Since
    /// reading STP2 creates the pool, calling STPJobs first makes the toggle abort.
    /// </summary>
    [ContextMenu("Toggle test")]
    public void STPToggle()
    {
        if (_stp2 == null)
            STPQueue();
        else
            STPAbort();
    }

    [ContextMenu("Count jobs")]
    public void STPJobs()
    {
        // InUseThreads counts the workers currently running an item.
        UnityEngine.Debug.Log("Threads in use:" + STP2.InUseThreads);

    }

    /// <summary>
    /// Measures enqueue cost by queueing 3000 thirty-second spins into a concurrency-4 group.
    /// Worked: 3000 / 4 = 750 rounds × 30 s = 22,500 s, about 6.25 hours unless cancelled. It
    /// replaces workgroup and Work, so earlier groups are out of STPAbort's reach.
    /// </summary>
    [ContextMenu("Check queue")]
    public void TestEnqueuePerformance()
    {
        Aborting = false;
        workgroup = STP2.CreateWorkItemsGroup(4);

        Work.Clear();

        for (int i = 0; i < 3000; i++)
        {
            Work.Add(workgroup.QueueWorkItem(() =>
            {
                this.TestLongWork();
            }));

        }



    }
    #endregion

    #region GeoIP class

    /// <summary>
    /// Maps rows of the Country table. The lookup reads only the integer bounds and the two codes.
    /// </summary>
    [SQLite.Table("Country")]
    private class Country : IDataAccessObject
    {
        [SQLite.Column("StartIP")]
        public string StartIP { get; set; }

        [SQLite.Column("EndIP")]
        public string EndIP { get; set; }

        /// <summary>
        /// Both bounds are compared inclusively and must hold integers in the same byte order that
        /// GetGlobalIP computes.
        /// </summary>
        [SQLite.Column("StartIP_Int")]
        public uint StartIP_Int { get; set; }

        [SQLite.Column("EndIP_Int")]
        public uint EndIP_Int { get; set; }

        [SQLite.Column("ShortCode")]
        public string ShortCode { get; set; }

        [SQLite.Column("LongCode")]
        public string LongCode { get; set; }
    }



    #endregion



}
