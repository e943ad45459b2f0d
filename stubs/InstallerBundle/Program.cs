// Stand-in for the product's installer bundle, a host program that cannot be had here. It is started by
// 020's BundleRunner as "<bundle> [-norestart] -burn.embedded <pipe> <secret> <process id>", connects to the
// runner's named pipe, proves the secret and its own process id, reports its progress (and, when it
// fails, an error) as the bundle's messages, sends its exit code in a terminate message, and exits with the code it is given in the environment
// variable INSTALLER_BUNDLE_EXIT_CODE (0 when unset; 3010 = restart required, 1641 = restart initiated).
// An answer of Cancel or Abort to a message ends it with 1602 (cancelled by the user).
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace InstallerBundle
{
    public static class Program
    {
        const uint ErrorMessage = 1;
        const uint ProgressMessage = 2;
        const uint CompleteMessage = 0xF0000002;
        const uint TerminateMessage = 0xF0000003;
        const int ResultCancel = 2;
        const int ResultAbort = 3;
        const int ErrorInstallUserExit = 1602;

        public static int Main(string[] args)
        {
            var embedded = Array.IndexOf(args, "-burn.embedded");
            if (embedded < 0 || embedded + 3 >= args.Length)
            {
                Console.Error.WriteLine("installer bundle stand-in: runs only embedded (-burn.embedded <pipe> <secret> <process id>).");
                return 87; // ERROR_INVALID_PARAMETER
            }

            var exitCodeText = Environment.GetEnvironmentVariable("INSTALLER_BUNDLE_EXIT_CODE");
            var exitCode = string.IsNullOrEmpty(exitCodeText) ? 0 : int.Parse(exitCodeText, CultureInfo.InvariantCulture);
            var noRestart = Array.IndexOf(args, "-norestart") >= 0;

            using (var pipe = new NamedPipeClientStream(".", args[embedded + 1], PipeDirection.InOut))
            {
                pipe.Connect(10000);

                var writer = new BinaryWriter(pipe, Encoding.Unicode);
                var reader = new BinaryReader(pipe, Encoding.Unicode);

                var secret = args[embedded + 2];
                writer.Write((uint)secret.Length);
                writer.Write(secret.ToCharArray());
                writer.Write((uint)System.Diagnostics.Process.GetCurrentProcess().Id);
                writer.Flush();

                if (reader.ReadUInt32() != 1)
                {
                    Console.Error.WriteLine("installer bundle stand-in: the runner refused the connection.");
                    return 5; // ERROR_ACCESS_DENIED
                }

                Console.WriteLine("installer bundle stand-in: connected (norestart: {0}), installing...", noRestart);

                for (var percentage = 0; percentage <= 100; percentage += 25)
                {
                    var result = Send(writer, reader, ProgressMessage, w => w.Write(percentage));
                    Console.WriteLine("installer bundle stand-in: progress {0}% answered {1}", percentage, result);
                    if (result == ResultCancel || result == ResultAbort)
                    {
                        return ErrorInstallUserExit;
                    }
                }

                if (exitCode != 0 && exitCode != 3010 && exitCode != 1641)
                {
                    var message = string.Format(CultureInfo.InvariantCulture, "The installation failed with error {0}.", exitCode);
                    var result = Send(writer, reader, ErrorMessage, w =>
                    {
                        w.Write(exitCode);
                        w.Write((uint)message.Length);
                        w.Write(message.ToCharArray());
                        w.Write(0); // no UI hint
                    });
                    Console.WriteLine("installer bundle stand-in: error {0} answered {1}", exitCode, result);
                }

                // The exit code also goes through the pipe: a process exit code keeps only 8 bits on Linux.
                writer.Write(TerminateMessage);
                writer.Write(4u);
                writer.Write(exitCode);
                writer.Flush();
            }

            Console.WriteLine("installer bundle stand-in: exiting with {0}", exitCode);

            return exitCode;
        }

        static int Send(BinaryWriter writer, BinaryReader reader, uint messageType, Action<BinaryWriter> writeData)
        {
            var data = new MemoryStream();
            using (var dataWriter = new BinaryWriter(data, Encoding.Unicode))
            {
                writeData(dataWriter);
            }

            var bytes = data.ToArray();
            writer.Write(messageType);
            writer.Write((uint)bytes.Length);
            writer.Write(bytes);
            writer.Flush();

            if (reader.ReadUInt32() != CompleteMessage)
            {
                throw new InvalidDataException("The runner sent an unexpected answer.");
            }

            reader.ReadUInt32(); // size of the answer

            return reader.ReadInt32();
        }
    }
}
