// Stand-in for the DDNS provider's update server, which can't be reached here. It serves on
// loopback the two requests the service sends: "?ip" answers the client's address as plain text,
// and "?d=&p=&h=&i=" checks its parameters and answers a result code (0 updated, 1 a parameter
// missing, 2 another domain, 3 not an IP address, 4 wrong password), or status 500 where the hosts
// file can't be written. In place of the provider's DNS, an update writes or replaces the line for
// h.d in the hosts file, which the service's local lookup reads.
// Usage: mono DdnsProvider.exe PORT DOMAIN PASSWORD [HOSTS_FILE, /etc/hosts by default]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace DdnsProvider
{
    static class Program
    {
        static void Main(string[] args)
        {
            string hostsFile = args.Length > 3 ? args[3] : "/etc/hosts";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string answer;
                if (request.Url.Query == "?ip")
                {
                    answer = request.RemoteEndPoint.Address.ToString();
                }
                else
                {
                    try
                    {
                        answer = Update(request.QueryString["d"], request.QueryString["p"], request.QueryString["h"], request.QueryString["i"], args[1], args[2], hostsFile);
                    }
                    catch (IOException e)
                    {
                        // The hosts file can't be written: the server fails the request.
                        context.Response.StatusCode = 500;
                        answer = e.Message;
                    }
                }
                Console.WriteLine(request.Url.PathAndQuery + " -> " + answer);

                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static string Update(string domain, string password, string host, string ip, string registeredDomain, string registeredPassword, string hostsFile)
        {
            IPAddress address;
            if (domain == null || password == null || host == null || ip == null) return "1";
            if (domain != registeredDomain) return "2";
            if (!IPAddress.TryParse(ip, out address)) return "3";
            if (password != registeredPassword) return "4";

            string name = host + "." + domain;
            string[] lines = File.ReadAllLines(hostsFile)
                .Where(line => !line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Skip(1).Contains(name))
                .Concat(new[] { address + "\t" + name })
                .ToArray();
            File.WriteAllLines(hostsFile, lines);
            return "0";
        }
    }
}
