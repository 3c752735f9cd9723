// Stand-in for BRIVERIA's BI collection server, which can't be had here. It takes the
// library's encrypted protobuf reports on http://127.0.0.1:<port>/, decodes them with its own
// RSA key pair and answers _TRUE_MATCHED_ when an event's category is a flagged MAC address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using BusinessIntelligenceCollection.Collection;
using BusinessIntelligenceCollection.ProtoBuf;

if (args.Length != 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: BIServer <port> <flagged-macs-file>");
    return 2;
}

var flagged = new HashSet<string>(File.ReadAllLines(args[1]).Select(l => l.Trim()).Where(l => l.Length > 0),
    StringComparer.OrdinalIgnoreCase);
var helper = new CryptoURLHelper();
using var rsa = RSA.Create(2048);
string privateKey = rsa.ToXmlString(true);

string url = $"http://127.0.0.1:{port}/";
using var listener = new HttpListener();
listener.Prefixes.Add(url);
listener.Start();

Console.WriteLine("BI_URL_CODE=" + helper.CreateCode(url));
Console.WriteLine("BI_PUBLIC_KEY_CODE=" + helper.CreateCode(rsa.ToXmlString(false)));

while (true)
{
    HttpListenerContext context = listener.GetContext();
    string answer = null;
    try
    {
        using var body = new MemoryStream();
        context.Request.InputStream.CopyTo(body);
        var encrypted = ProtobufSerializer.PBDeserialize<BITrackingClientEncryptedData>(body.ToArray());
        string code3 = helper.RSADecrypt(privateKey, encrypted.Code);
        var report = ProtobufSerializer.PBDeserialize<BITrackingClientReportData>(helper.GetCode2(encrypted.Package, code3));

        if (report != null && Code3(report) == code3)
        {
            bool matched = false;
            foreach (var ev in report.BITrackingEventGroups.SelectMany(g => g.Client_Events))
            {
                Console.WriteLine($"{report.Track_ID} {report.Client_CallerAppName} {report.Client_DeviceModel} {report.Client_DeviceProductType} {ev.EventCategory} {ev.EventLabel}");
                matched |= flagged.Contains(ev.EventCategory);
            }
            answer = matched ? "_TRUE_MATCHED_" : "_NOT_MATCHED_";
        }
    }
    catch (Exception)
    {
    }

    context.Response.StatusCode = answer == null ? 400 : 200;
    byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    context.Response.Close();
}

// The client's Code3: SHA-256 of the report's identity fields and its UTC time, in base64.
static string Code3(BITrackingClientReportData r)
    => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(r.Track_ID + r.SerialNumber + r.Client_DeviceModel
        + r.Client_RandomUUID + r.Client_CallerAppName + r.Client_utcDateTime.ToString("yyyyMMddHHmmssfff"))));
