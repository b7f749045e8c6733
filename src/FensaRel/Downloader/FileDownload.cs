/*
 * Downloads a URL to a file with HttpWebRequest on the calling thread. When the server answers
 * with partial content it resumes from the bytes already on disk; otherwise it restarts from an
 * empty file. Progress, status, completion and error are reported through events raised
 * synchronously from inside DownloadFile. StopDownload sets a flag that the read loop checks after
 * each chunk. When auto-resume is on, a WebException after a 206 reply makes OnDownloadError start
 * DownloadFile again with the same link and path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace FensaRel.Downloader
{
    public class FileDownload
    {
        /// <summary>
        /// Link and path are kept so an automatic resume can call DownloadFile again with the same
        /// arguments.
        /// </summary>
        private string fileLink;
        private string fileSavePath;
        private bool autoResumeDownload;
        private bool resumable;
        /// <summary>
        /// Starts true, but DownloadFile clears it first, so calling StopDownload before a download
        /// starts has no effect on it.
        /// </summary>
        private bool stopDownload = true;

        public FileDownload()
        {
            autoResumeDownload = false;
        }

        public FileDownload(bool resumeIfResumable)
        {
            autoResumeDownload = resumeIfResumable;
        }

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<DownloadErrorEventArgs> DownloadError;

        public event EventHandler DownloadCompleted;

        public event EventHandler<DownloadStatusChangedEventArgs> DownloadStatusChanged;

        /// <summary>
        /// The target is opened before the request: an existing non-empty file is appended to and
        /// its length becomes the range start; otherwise a new file is created.
        /// </summary>
        public void DownloadFile(String url, String savePath)
        {
            stopDownload = false;
            // Whether this attempt's server honoured the range; a failed connection leaves it
            // false, so auto-resume does not retry it at once.
            resumable = false;
            fileLink = url;
            fileSavePath = savePath;
            long savedLength = 0L;
            FileStream fileStream;
            if (File.Exists(savePath))
            {
                savedLength = new FileInfo(savePath).Length;
            }
            if (savedLength > 0)
            {
                fileStream = new FileStream(savePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            }
            else
            {
                fileStream = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            }
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Proxy = null;
                // With no saved bytes this asks for the range from byte 0, so a server that
                // supports ranges still answers 206 and the download counts as resumable.
                req.AddRange((int)savedLength);
                // The callback is set on the process-wide ServicePointManager, so it applies to
                // every later HttpWebRequest in the process.
                ServicePointManager.ServerCertificateValidationCallback = MonoRemoteCertificateValidationCallback;
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.PartialContent)
                    {
                        resumable = true;
                        var statusEvent = new DownloadStatusChangedEventArgs();
                        statusEvent.canResume = resumable;
                        OnDownloadStatusChanged(statusEvent);
                    }
                    else
                    {
                        savedLength = 0L;
                        resumable = false;
                        var statusEvent = new DownloadStatusChangedEventArgs();
                        statusEvent.canResume = false;
                        OnDownloadStatusChanged(statusEvent);
                        // The stream is disposed before File.WriteAllText empties the file, then
                        // reopened in append mode, so the full response replaces the stale partial
                        // data.
                        fileStream.Dispose();
                        File.WriteAllText(savePath, string.Empty);
                        fileStream = new FileStream(savePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                    // Total size is the bytes kept (none when the whole file is sent) plus the
                    // bytes in this response.
                    long totalBytes = savedLength + response.ContentLength;
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[4048];
                        int size;
                        // Example: with 1000 bytes saved, a 206 reply with ContentLength 500 gives
                        // totalBytes 1500. bytesRead starts at 1000, so a 400-byte chunk reports
                        // 1400 of 1500, about 93.3 percent.
                        long bytesRead = savedLength;

                        Stopwatch stopWatch = new Stopwatch();
                        stopWatch.Start();
         
                        while ((size = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fileStream.Write(buffer, 0, size);
                            bytesRead += size;


                            
                            var progressEvent = new DownloadProgressChangedEventArgs();
                            progressEvent.bytesReceived = bytesRead;                               //Current received bytes and bytes to recevive
                            progressEvent.bytesToReceive = totalBytes;
                            // Speed is bytes per second for this chunk alone, measured since the
                            // previous chunk was handled: the stopwatch restarts after each chunk.
                            progressEvent.currentSpeed = size / (float)stopWatch.Elapsed.TotalSeconds;         //Download speed in bytes per second
                            {
                                progressEvent.progressPercentage = (((float)(bytesRead)) / ((float)totalBytes)) * 100;            //Progress from 0.0f to 100.0f
                                long remainingBytes = totalBytes - bytesRead;
                                // Example: with 100 bytes left and a 400-byte chunk that took 0.1
                                // s, the speed is 4000 bytes per second; 100 / 4000 is 0.025,
                                // which the cast truncates to 0 seconds.
                                progressEvent.timeLeft = (long)(remainingBytes / (size / (float)stopWatch.Elapsed.TotalSeconds));         //Estimated time Left in amount of seconds
                            }
                            

                            OnDownloadProgressChanged(progressEvent);
                            // Returning here leaves through the using blocks and the finally
                            // block, which close the response and the file. No completion event is
                            // raised, and the saved bytes stay on disk for a later resume.
                            if (stopDownload)
                            {
                                return;
                            }
                            stopWatch.Restart();
                        }
                    }
                }
                // The file is closed before DownloadCompleted is raised, so a handler can open it;
                // the second Dispose in finally does nothing on the already disposed stream.
                fileStream.Dispose();
                fileStream.Close();
                OnDownloadComplete(new System.EventArgs());
            }
            catch (WebException ex)
            {
                // Only WebException is caught and reported. Other exceptions, such as file errors
                // while writing, leave the method after finally disposes the stream.
                OnDownloadError(new DownloadErrorEventArgs(ex));
            }
            finally
            {
                fileStream.Dispose();
            }
        }

        public void StopDownload()
        {
            // Only sets the flag; the running loop notices it after its next chunk and progress
            // event, so a progress handler can stop the download.
            stopDownload = true;
        }

        protected virtual void OnDownloadStatusChanged(DownloadStatusChangedEventArgs e)
        {
            // The delegate is copied to a local, so an unsubscribe on another thread between the
            // null check and the call cannot leave it null.
            EventHandler<DownloadStatusChangedEventArgs> handler = DownloadStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            EventHandler<DownloadProgressChangedEventArgs> handler = DownloadProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnDownloadComplete(EventArgs e)
        {
            EventHandler handler = DownloadCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnDownloadError(DownloadErrorEventArgs e)
        {
            EventHandler<DownloadErrorEventArgs> handler = DownloadError;
            if (handler != null)
            {
                handler(this, e);
            }

            // Auto-resume calls DownloadFile again from inside the error handler, only when this
            // attempt's server answered 206, so a server that cannot be reached is not retried.
            if (autoResumeDownload)
            {
                if (resumable)
                {
                    // The retry runs synchronously inside the failed attempt's catch block,
                    // re-reads the file length and appends from there.
                    DownloadFile(fileLink, fileSavePath);
                }
            }
        }

        /// <summary>
        /// Accepts certificates with no policy errors and rejects any error set other than chain
        /// errors alone. For chain errors it rebuilds the chain with online revocation checks on
        /// the entire chain and a one-minute retrieval timeout.
        /// </summary>
        private bool MonoRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            bool isOk = true;
            // If there are errors in the certificate chain, rebuild the chain to verify it.
            if (errors != SslPolicyErrors.None)
            {
                if (errors != SslPolicyErrors.RemoteCertificateChainErrors || chain == null)
                {
                    return false;
                }
                // The build runs once per status entry with the same policy, and any failed build
                // rejects the certificate; an empty status list leaves isOk true.
                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        isOk = false;
                    }
                }
            }
            return isOk;
        }
    }

    /// <summary>
    /// Raised once per attempt that gets a response; canResume is true only for a 206 reply.
    /// </summary>
    public class DownloadStatusChangedEventArgs : EventArgs
    {
        public bool canResume;
    }

    /// <summary>
    /// Filled for each chunk written; bytesReceived and bytesToReceive include bytes kept from an
    /// earlier attempt.
    /// </summary>
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long bytesReceived;                              //Bytes received, bytes to receive
        public long bytesToReceive;
        public float progressPercentage;                        //From 0 - 100%
        public float currentSpeed;                              //Current speed   
        public long timeLeft;                                   //Remaining time
    }

    public class DownloadErrorEventArgs : EventArgs
    {
        public WebException exception;

        public DownloadErrorEventArgs(WebException e)
        {
            exception = e;
        }
    }
}
