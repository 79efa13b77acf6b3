// Stand-in for the support server that NetHelp's upload dialog posts its archive to. The real
// server is not part of NetHelp; this one takes the multipart/form-data POST that the dialog
// writes, saves the archive and answers "$$RETURNCODE=" with 8 digits and a line break:
// 00000000 when a ticket number, first name, last name and a non-empty zipfile arrived, otherwise
// a code whose digits name what was missing (1 ticketnum, 10 firstname, 100 lastname, 1000 zipfile).
// Usage: UploadServer <loopback address> <port> <folder for archives>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace UploadServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: UploadServer <loopback address> <port> <folder for archives>");
                return 1;
            }
            string saveFolder = Directory.CreateDirectory(args[2]).FullName;
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", args[0], args[1]));
            listener.Start();
            Console.WriteLine("Listening on http://{0}:{1}/MRAS/upload, saving archives in {2}", args[0], args[1], saveFolder);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string reply = "$$RETURNCODE=" + Receive(context.Request, saveFolder).ToString("D8") + "\r\n";
                Console.Write(reply);
                byte[] replyBytes = Encoding.ASCII.GetBytes(reply);
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(replyBytes, 0, replyBytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Reads the form, saves the archive and gives the return code.
        /// </summary>
        private static int Receive(HttpListenerRequest request, string saveFolder)
        {
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            var fields = new Dictionary<string, byte[]>();
            string fileName = null;
            Match boundary = Regex.Match(request.ContentType ?? string.Empty, "boundary=\"?([^\";]+)");
            if (request.HttpMethod == "POST" && boundary.Success)
            {
                fileName = ReadParts(body, Encoding.ASCII.GetBytes("--" + boundary.Groups[1].Value), fields);
            }

            int code = 0;
            if (!HasText(fields, "ticketnum")) code += 1;
            if (!HasText(fields, "firstname")) code += 10;
            if (!HasText(fields, "lastname")) code += 100;
            if (!fields.ContainsKey("zipfile") || fields["zipfile"].Length == 0)
            {
                code += 1000;
            }
            else
            {
                string savePath = Path.Combine(saveFolder, string.IsNullOrEmpty(fileName) ? "upload.zip" : fileName);
                File.WriteAllBytes(savePath, fields["zipfile"]);
                Console.WriteLine("Saved {0} for ticket {1}", savePath, Text(fields, "ticketnum"));
            }
            return code;
        }

        /// <summary>
        /// Splits the body at each delimiter into named parts; returns the file part's name.
        /// </summary>
        private static string ReadParts(byte[] body, byte[] delimiter, Dictionary<string, byte[]> fields)
        {
            string fileName = null;
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length + 2;
                int next = IndexOf(body, delimiter, partStart);
                int contentStart = next < 0 ? -1 : IndexOf(body, headerEnd, partStart);
                if (contentStart < 0 || contentStart > next)
                {
                    break;
                }
                string headers = Encoding.UTF8.GetString(body, partStart, contentStart - partStart);
                contentStart += headerEnd.Length;
                // The content ends with the line break that comes before the next delimiter.
                byte[] content = new byte[Math.Max(0, next - 2 - contentStart)];
                Array.Copy(body, contentStart, content, 0, content.Length);

                Match name = Regex.Match(headers, "\\bname=\"([^\"]*)\"");
                Match file = Regex.Match(headers, "\\bfilename=\"([^\"]*)\"");
                if (name.Success)
                {
                    fields[name.Groups[1].Value] = content;
                }
                if (file.Success)
                {
                    fileName = Path.GetFileName(file.Groups[1].Value);
                }
                start = next;
            }
            return fileName;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Text(Dictionary<string, byte[]> fields, string name)
        {
            return fields.ContainsKey(name) ? Encoding.UTF8.GetString(fields[name]).Trim() : string.Empty;
        }

        private static bool HasText(Dictionary<string, byte[]> fields, string name)
        {
            return Text(fields, name).Length > 0;
        }
    }
}
