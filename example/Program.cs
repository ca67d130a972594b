using System;
using System.Collections;
using LockNameSpace;

// The front-desk system's part: hand the card's parameters to the encoder interface and run each job in turn.
// Arguments: <hotel id> <lock number> "<end time>" <card count>
Hashtable paramInfo = new Hashtable
{
    { "LockInfo", args[0] },
    { "LockNum", args[1] },
    { "LockEndTime", args[2] },
    { "LockCardNum", args[3] }
};
LockInterfaceInvoke lockInterface = new LockInterfaceInvoke();
string cardData;

Console.WriteLine("InitDevice: " + lockInterface.InitDevice(paramInfo, out cardData) + " " + cardData);
Console.WriteLine("MakeLockCard: " + lockInterface.MakeLockCard(paramInfo, out cardData) + " " + cardData);
Console.WriteLine("ReadLockCard: " + lockInterface.ReadLockCard(paramInfo, out cardData) + " " + cardData);
Console.WriteLine("ClearLockCard: " + lockInterface.ClearLockCard(paramInfo, out cardData) + " " + cardData);
Console.WriteLine("DisposeDevice: " + lockInterface.DisposeDevice(paramInfo, out cardData) + " " + cardData);
