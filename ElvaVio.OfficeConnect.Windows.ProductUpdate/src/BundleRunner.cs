using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// Runs an installer bundle embedded in this process: the bundle is started with
    /// <c>-burn.embedded &lt;pipe&gt; &lt;secret&gt; &lt;process id&gt;</c>, connects to the named pipe,
    /// proves the secret and the process id, and then sends its error and progress messages, each of
    /// which is answered with a <see cref="BundleResult"/>. A bundle may end with a terminate message that
    /// carries its exit code, which is then taken in place of the process exit code (a process can return
    /// only its low eight bits on some systems, which loses the restart codes 3010 and 1641).
    /// </summary>
    public class BundleRunner
    {
        private const uint ErrorMessage = 1;
        private const uint ProgressMessage = 2;
        private const uint CompleteMessage = 0xF0000002;
        private const uint TerminateMessage = 0xF0000003;

        private int? reportedExitCode;

        public BundleRunner(string bundlePath)
        {
            this.Path = bundlePath;
        }

        /// <summary>
        /// Raised when the bundle reports an error.
        /// </summary>
        public event EventHandler<BundleErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Raised when the bundle reports its progress.
        /// </summary>
        public event EventHandler<BundleProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Gets the path to the bundle.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bundle is told not to restart the computer.
        /// </summary>
        public bool SuppressRestart { get; set; }

        /// <summary>
        /// Runs the bundle and returns its exit code.
        /// </summary>
        public int Run()
        {
            return this.Run(null);
        }

        /// <summary>
        /// Runs the bundle with the given command line and returns its exit code.
        /// </summary>
        public int Run(string commandLine)
        {
            var pipeName = "bpe_" + Guid.NewGuid().ToString("N");
            var pipeSecret = Guid.NewGuid().ToString("N");

            using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            using (var bundleProcess = new Process())
            {
                bundleProcess.StartInfo.FileName = this.Path;
                bundleProcess.StartInfo.Arguments = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}{1} -burn.embedded {2} {3} {4}",
                    commandLine ?? string.Empty,
                    this.SuppressRestart ? " -norestart" : string.Empty,
                    pipeName,
                    pipeSecret,
                    Process.GetCurrentProcess().Id).Trim();
                bundleProcess.StartInfo.UseShellExecute = false;
                bundleProcess.StartInfo.CreateNoWindow = true;
                bundleProcess.Start();

                if (Connect(pipe, pipeSecret, bundleProcess))
                {
                    this.PumpMessages(pipe);
                }

                bundleProcess.WaitForExit();

                return this.reportedExitCode ?? bundleProcess.ExitCode;
            }
        }

        private static bool Connect(NamedPipeServerStream pipe, string pipeSecret, Process bundleProcess)
        {
            // A bundle that exits without connecting must not leave us waiting.
            var connection = pipe.BeginWaitForConnection(null, null);
            while (!connection.AsyncWaitHandle.WaitOne(100))
            {
                if (bundleProcess.HasExited)
                {
                    return false;
                }
            }

            pipe.EndWaitForConnection(connection);

            var reader = new BinaryReader(pipe, Encoding.Unicode);
            var secret = ReadString(reader);
            var processId = reader.ReadUInt32();

            var verified = string.Equals(secret, pipeSecret, StringComparison.Ordinal) && processId == (uint)bundleProcess.Id;

            var writer = new BinaryWriter(pipe);
            writer.Write(verified ? 1u : 0u);
            writer.Flush();

            return verified;
        }

        private void PumpMessages(Stream pipe)
        {
            var reader = new BinaryReader(pipe, Encoding.Unicode);
            var writer = new BinaryWriter(pipe);

            while (true)
            {
                uint messageType;
                try
                {
                    messageType = reader.ReadUInt32();
                }
                catch (EndOfStreamException)
                {
                    return;
                }

                var data = reader.ReadBytes((int)reader.ReadUInt32());
                var result = BundleResult.None;

                if (messageType == TerminateMessage)
                {
                    this.reportedExitCode = BitConverter.ToInt32(data, 0);

                    return;
                }

                using (var dataReader = new BinaryReader(new MemoryStream(data), Encoding.Unicode))
                {
                    switch (messageType)
                    {
                        case ErrorMessage:
                            var errorArgs = new BundleErrorEventArgs
                            {
                                Code = dataReader.ReadInt32(),
                                Message = ReadString(dataReader),
                                UiHint = dataReader.ReadInt32(),
                            };
                            this.ErrorOccurred?.Invoke(this, errorArgs);
                            result = errorArgs.Result;
                            break;

                        case ProgressMessage:
                            var progressArgs = new BundleProgressEventArgs { ProgressPercentage = dataReader.ReadInt32() };
                            this.ProgressChanged?.Invoke(this, progressArgs);
                            result = progressArgs.Result;
                            break;

                        default:
                            result = BundleResult.Error;
                            break;
                    }
                }

                writer.Write(CompleteMessage);
                writer.Write(4u);
                writer.Write((int)result);
                writer.Flush();
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            var length = (int)reader.ReadUInt32();

            return new string(reader.ReadChars(length));
        }
    }
}
