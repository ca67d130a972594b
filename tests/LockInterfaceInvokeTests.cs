/*
 * xUnit tests that drive LockInterfaceInvoke through opening the encoder, issuing, reading,
 * clearing and closing, passing Hashtable parameters and checking the returned status string and
 * the cardData out value. xUnit builds a new class instance for each test, and the constructor
 * opens the encoder, so every test starts with an open device. The helpers and tests share the
 * cardData field, so a test checks cardData right after the call that filled it.
 */
using System.Collections;
using LockNameSpace;
using Xunit;

// The stand-in holds one encoder and one card per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LockInterfaceInvokeTests
{
    private readonly LockInterfaceInvoke lockInterface = new LockInterfaceInvoke();
    private string cardData;

    /// <summary>
    /// Builds the four keys a card issue reads, with a fixed end time and card count, so tests vary
    /// only the hotel id and lock number.
    /// </summary>
    private static Hashtable GuestCard(string lockInfo, string lockNum) => new Hashtable
    {
        { "LockInfo", lockInfo },
        { "LockNum", lockNum },
        { "LockEndTime", "2026-12-20 12:00" },
        { "LockCardNum", "1" }
    };

    /// <summary>
    /// Passes only LockInfo, because a read needs nothing else here; the card's contents land in
    /// the cardData field.
    /// </summary>
    private string Read(string lockInfo) => lockInterface.ReadLockCard(new Hashtable { { "LockInfo", lockInfo } }, out cardData);

    public LockInterfaceInvokeTests()
    {
        // Asserting here fails any test whose setup cannot open the encoder, instead of letting it
        // fail later with a misleading message.
        Assert.Equal("Success", lockInterface.InitDevice(new Hashtable(), out cardData));
    }

    [Fact]
    public void InitDevice_OpensTheEncoder()
    {
        // Closing first shows that InitDevice reopens the encoder after a dispose, not just on
        // first use.
        lockInterface.DisposeDevice(new Hashtable(), out cardData);

        Assert.Equal("Success", lockInterface.InitDevice(new Hashtable(), out cardData));
        Assert.Equal("Success", lockInterface.ClearLockCard(GuestCard("1001", "0203"), out cardData));
    }

    [Fact]
    public void MakeLockCard_IssuesAGuestCard()
    {
        Assert.Equal("Success", lockInterface.MakeLockCard(GuestCard("1001", "0203"), out cardData));
        // Only the leading bytes are fixed; the rest of the card data depends on the parameters.
        Assert.StartsWith("551501", cardData);
    }

    [Fact]
    public void ReadLockCard_GivesTheLockNumber()
    {
        lockInterface.MakeLockCard(GuestCard("1001", "0203"), out cardData);

        Assert.Equal("Success", Read("1001"));
        // Read data can carry trailing null characters, so they are trimmed before comparing.
        Assert.Equal("0203", cardData.TrimEnd('\0'));
    }

    [Fact]
    public void ClearLockCard_LeavesABlankCard()
    {
        lockInterface.MakeLockCard(GuestCard("1001", "0203"), out cardData);

        Assert.Equal("Success", lockInterface.ClearLockCard(GuestCard("1001", "0203"), out cardData));
        Assert.Equal("不是宾客卡", Read("1001"));
    }

    [Fact]
    public void DisposeDevice_ClosesTheEncoder()
    {
        Assert.Equal("Success", lockInterface.DisposeDevice(new Hashtable(), out cardData));
        Assert.Equal("读卡失败,错误代码1", Read("1001"));
    }

    [Fact]
    public void AClosedEncoder_FailsMakingAndClearingTheCard()
    {
        lockInterface.DisposeDevice(new Hashtable(), out cardData);

        Assert.Equal("读卡失败,错误代码1", lockInterface.MakeLockCard(GuestCard("1001", "0203"), out cardData));
        Assert.Equal("发卡器的感应区无卡,请检查!", lockInterface.ClearLockCard(new Hashtable(), out cardData));

        // once a card has been read, the buffer still holds it after the encoder closes
        lockInterface.InitDevice(new Hashtable(), out cardData);
        Read("1001");
        lockInterface.DisposeDevice(new Hashtable(), out cardData);
        // The Read above filled the buffer, so clearing now fails with a different message than
        // the empty-buffer case.
        Assert.Equal("清卡失败,获取卡片数据失败错误代码1", lockInterface.ClearLockCard(new Hashtable(), out cardData));
    }

    [Fact]
    public void MakeLockCard_RefusesAnEmptyLockNumber()
    {
        Assert.Equal("制卡失败,错误代码2", lockInterface.MakeLockCard(GuestCard("1001", ""), out cardData));
        // A failed issue leaves cardData null.
        Assert.Null(cardData);
    }

    [Fact]
    public void AnotherHotelsCard_IsNeitherReadNorErased()
    {
        lockInterface.MakeLockCard(GuestCard("1001", "0203"), out cardData);

        Assert.Equal("非本酒店卡", Read("1002"));
        Assert.Equal("清卡失败,错误代码3", lockInterface.ClearLockCard(new Hashtable(), out cardData));
        // The hotel-3 clear left the card intact, so the matching hotel id still reads it.
        Assert.Equal("Success", Read("1001"));
    }

    [Fact]
    public void Assignment_KeepsAKeyLeftOutOfALaterCall()
    {
        lockInterface.Assignment(GuestCard("1001", "0203"));
        // The second call replaces only LockNum, so the later calls with empty tables use the
        // stored hotel id and the lock number 0305.
        lockInterface.Assignment(new Hashtable { { "LockNum", "0305" } });

        Assert.Equal("Success", lockInterface.MakeLockCard(new Hashtable(), out cardData));
        Assert.Equal("Success", lockInterface.ReadLockCard(new Hashtable(), out cardData));
        Assert.Equal("0305", cardData.TrimEnd('\0'));
    }
}
