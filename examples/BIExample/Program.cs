// The library's example: what AluCheckTool's BIEvent.DoBILogEventAsync and Check button do,
// with the data folder, device serial and MAC addresses from the command line.
using System;
using System.IO;
using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;

// The data folder, the device serial and at least one MAC address are required; exit code 2 marks
// a usage error.
if (args.Length < 3)
{
    Console.Error.WriteLine("usage: BIExample <data-folder> <device-serial> <mac> [<mac>...]");
    return 2;
}

const string TrackID = "F4G+1cMeGJMpBV2rPJuYCFxSSBMdwctqo65tyjgUN7xgc=";
// Normalised to exactly one trailing separator, so "data" and "data\" give the same folder string.
string folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(args[0])) + Path.DirectorySeparatorChar;
string serial = args[1];
Directory.CreateDirectory(folder);

BITrackingManager manager = BusinessIntelligenceWin32Dispatcher.Context.GetInstance(TrackingManagerID.Service_GiftBox);
bool init = manager.Init(TrackID, serial, "1.0.0.0", "1.0.0.0", Environment.OSVersion.Version.ToString(), "en", folder);
Console.WriteLine($"Init: {init}");
if (!init)
    return 1;

// Web transfer must be set up before the posts below, which otherwise return Uninit.
manager.WebTransferInit(serial, "BRIVERIA Notebook", (int)BITrackingProductTypes.PRODUCT_TYPE_NOTEBOOK, new DateTime(1900, 1, 1), "ALUCHK");

bool isRisky = false;
bool isUnchecked = false;
for (int i = 2; i < args.Length; i++)
{
    BIErrorCode ret = await manager.BISendEventExtHTTPPostAsync(BI_SUBJECTS.ALU_WIN32_2, args[i], BI_BEHAVIOR.InfoLog, BI_PAGES.UNKNOWN, "3", "0123456789", 1);
    Console.WriteLine($"{args[i]}: {ret}");
    // Any CheckFailed marks risk; any other non-Success result, such as Uninit or InternetIoError,
    // only marks the run as incomplete. Risk wins when both occur.
    isRisky |= ret == BIErrorCode.CheckFailed;
    isUnchecked |= ret != BIErrorCode.CheckFailed && ret != BIErrorCode.Success;
}
if (isRisky)
    Console.WriteLine("at risk");
else if (isUnchecked)
    Console.WriteLine("not completed");

// When the recorder is configured, this writes a new .abi file before the await completes, so the
// listing below can include it.
await manager.BISendEventNoWait(BI_SUBJECTS.ALU_WIN32_2, "checked", BI_BEHAVIOR.InfoLog, BI_PAGES.UNKNOWN);
foreach (string file in Directory.GetFiles(folder, "*.abi"))
    Console.WriteLine(file);
return 0;
