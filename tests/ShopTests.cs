/*
 * Drives the shop through its own UI, as a player would. Each test starts a game past the
 * tutorial, opens a screen, taps plates and buttons picked by the text they show, then checks
 * balances, consumable counts and owned weapons on the player's info. TapPlate, TapButton, Item
 * and Shows find elements and read labels, while Tap and Window come from TestGame. The override
 * test instead builds its XML in memory and applies it to the shop config directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using static TestGame;

public class ShopTests
{
    static void TapPlate(string itemId)
    {
        // Single throws when no plate, or more than one plate, carries the id, so a missing plate
        // fails the test here.
        Tap(Window<ShopScreen>().GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.item.id == itemId));
    }

    // The shop's button that shows this text as its second line, as the player reads it.
    static void TapButton(NUIElement window, string text)
    {
        // Buttons are told apart only by the text of their second line, usually a formatted price;
        // two buttons showing the same text make Single throw.
        Tap(window.GetComponentsInChildren<UIMainButton>().Single(b => b.label2.text == text));
    }

    static CommonShopItem Item(string id)
    {
        // The cast throws for a shop item that is not a CommonShopItem, such as a bank item.
        return (CommonShopItem)Singleton.shopData.GetShopItem(id);
    }

    static bool Shows(NUIElement window, string text)
    {
        // A window that is not open gives false, not an exception, so the calling assert reports
        // the failure.
        return window != null && window.GetComponentsInChildren<UILabel>().Any(l => l.text == text);
    }

    [Fact]
    public void AWeaponBoughtFromHomeWithCreditsIsPaidOwnedEquippedAndKeptForTheNextRun()
    {
        // The folder is kept so that the restart below reads the same save.
        string folder = TestGame.StartPastTutorial();
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency;
        CommonShopItem mauler = Item("item_shotgun_mauler");

        Tap(Window<HomeScreen>().transform.Find("Buttons/WeaponsButton"));
        Tap(Window<ShopScreen>().GetComponentsInChildren<WeaponTypePlate>().Single(p => p.GetWeaponType() == WeaponData.Type.Shotgun));
        Assert.True(Shows(Window<ShopScreen>(), "ALL TIERS"));
        // The buy button is found by the price exactly as the shop formats it.
        TapButton(Window<ShopScreen>(), UIUtil.FormatScCurrencyString(mauler.price, true));

        Assert.Equal(soft - mauler.price, stats.softCurrency);
        Assert.True(Shows(Window<HomeOverlay>(), UIUtil.FormatScCurrencyString(soft - mauler.price, true)));
        Assert.Equal("shotgun_mauler", Singleton.playerInfo.weapons.GetEquippedWeapon());

        // Quitting and starting on the same folder shows that the purchase, the balance and the
        // equipped weapon survive a restart.
        Engine.Quit();
        TestGame.Start(folder);
        Assert.Equal(soft - mauler.price, Singleton.playerInfo.stats.softCurrency);
        Assert.True(Singleton.playerInfo.weapons.HasWeapon("shotgun_mauler"));
        Assert.Equal("shotgun_mauler", Singleton.playerInfo.weapons.GetEquippedWeapon());
    }

    [Fact]
    public void APricePastTheBalanceIsRefusedWithThePopupOrTheBankForGold()
    {
        TestGame.StartPastTutorial();
        var stats = Singleton.playerInfo.stats;
        var consumables = Singleton.playerInfo.consumables;
        // Spending everything but 100 leaves exactly 100 credits: a balance of 5000 spends 4900.
        stats.SpendMoney("soft", stats.softCurrency - 100, "Test", "Test");
        int drones = consumables.GetConsumableCount("drone"), hard = stats.hardCurrency;
        Singleton.nui.OpenShopScreenItems();
        Engine.Frame();

        TapPlate("item_drone");
        TapButton(Window<ShopScreen>(), UIUtil.FormatScCurrencyString(Item("item_drone").price, true));
        // A refused purchase opens the popup and leaves both the balance and the drone count as
        // they were.
        Assert.True(Shows(Window<InfoPopup>(), "NOT ENOUGH FUNDS"));
        Assert.Equal(100, stats.softCurrency);
        Assert.Equal(drones, consumables.GetConsumableCount("drone"));

        // The popup is closed first, so the next taps reach the shop screen.
        Window<InfoPopup>().Close();
        TapPlate("pack_starter");
        // The starter pack is priced in gold; a short gold balance opens the bank instead of the
        // refusal popup.
        TapButton(Window<ShopScreen>(), UIUtil.FormatHcCurrencyString(Item("pack_starter").price, true));
        Assert.NotNull(Window<BankPopup>());
        Assert.Equal(hard, stats.hardCurrency);
    }

    [Fact]
    public void ABoughtConsumableAddsOneToItsCount()
    {
        TestGame.StartPastTutorial();
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency, medkits = Singleton.playerInfo.consumables.GetConsumableCount("medkit");
        Singleton.nui.OpenShopScreenItems();
        Engine.Frame();

        TapPlate("item_medkit");
        TapButton(Window<ShopScreen>(), UIUtil.FormatScCurrencyString(Item("item_medkit").price, true));

        Assert.Equal(medkits + 1, Singleton.playerInfo.consumables.GetConsumableCount("medkit"));
        Assert.Equal(soft - Item("item_medkit").price, stats.softCurrency);
        Assert.True(Shows(Window<ShopScreen>(), "OWNED: " + (medkits + 1)));
    }

    [Fact]
    public void ABoughtPackHandsOutEverythingInIt()
    {
        TestGame.StartPastTutorial();
        var stats = Singleton.playerInfo.stats;
        var consumables = Singleton.playerInfo.consumables;
        // The 100 gold is added before the starting balances are read, so the expected sums below
        // include it.
        stats.EarnMoney("hard", 100, "Test", "Test", "Test");
        int soft = stats.softCurrency, hard = stats.hardCurrency, medkits = consumables.GetConsumableCount("medkit"), drones = consumables.GetConsumableCount("drone");
        Singleton.nui.OpenShopScreenItems();
        Engine.Frame();

        TapPlate("pack_starter");
        TapButton(Window<ShopScreen>(), UIUtil.FormatHcCurrencyString(Item("pack_starter").price, true));

        var contents = ShopPackData.GetPackById("pack_starter");
        // Every entry of the same item is summed, so two medkit entries of 2 and 3 give 5.
        Func<string, int> amount = item => contents.Where(p => p.item == item).Sum(p => p.amount);
        // Gold falls by the pack's price and rises by any gold the pack holds.
        Assert.Equal(hard - Item("pack_starter").price + amount("hc"), stats.hardCurrency);
        Assert.Equal(soft + amount("sc"), stats.softCurrency);
        Assert.Equal(medkits + amount("item_medkit"), consumables.GetConsumableCount("medkit"));
        Assert.Equal(drones + amount("item_drone"), consumables.GetConsumableCount("drone"));
        Assert.True(Singleton.playerInfo.weapons.HasWeapon("shotgun_mauler"));
        // Once bought, the pack's plate leaves the shop screen.
        Assert.DoesNotContain(Window<ShopScreen>().GetComponentsInChildren<CommonShopItemPlate>(), p => p.item.id == "pack_starter");
    }

    [Fact]
    public void AMysteryBoxSpinIsPaidForAndGrantsThePickedPrize()
    {
        TestGame.StartPastTutorial();
        // A fixed seed makes the spin's pick repeatable, which is why the prize can be expected to
        // be gold.
        UnityEngine.Random.seed = 3;
        var stats = Singleton.playerInfo.stats;
        int hard = stats.hardCurrency;
        CommonShopItem box = Item("box_hc");
        Singleton.nui.OpenShopScreenItems();
        Engine.Frame();

        TapPlate("box_hc");
        TapButton(Window<ShopScreen>(), UIUtil.FormatHcCurrencyString(box.price, true));
        MysteryBoxPopup popup = Window<MysteryBoxPopup>();
        Assert.Equal(hard - box.price, stats.hardCurrency);
        UIMainButton stop = popup.transform.Find("Bottom/StopButton").GetComponent<UIMainButton>();
        // The wheel spins for 30 frames before the first tap on the stop button.
        Engine.Frames(30);
        Tap(stop);
        // Up to 3000 frames pass until the same button reads CLAIM REWARD; the second tap claims
        // the prize.
        for (int i = 0; i < 3000 && stop.label1.text != "CLAIM\nREWARD"; i++) Engine.Frame();
        Tap(stop);

        // The prize is the one box item marked as received.
        BoxData prize = popup.GetComponentsInChildren<MysteryBoxItem>().Single(m => m.IsRewardReceived()).itemData;
        Assert.Equal("hc", prize.item);
        Assert.Equal(hard - box.price + prize.amount, stats.hardCurrency);
        Engine.Frames(60);
        // Sixty frames later the spin count for this box reads zero.
        Assert.Equal(0, stats.GetMysteryBoxSpinCount("box_hc"));
    }

    [Fact]
    public void TheBanksUnpaidBillingDeliversNothingAndAPaidOneDeliversThePack()
    {
        TestGame.StartPastTutorial();
        var stats = Singleton.playerInfo.stats;
        int hard = stats.hardCurrency;
        Tap(Window<HomeOverlay>().transform.Find("TopMenu/PlusButton"));
        BankPopup bank = Window<BankPopup>();
        var pack = (IAPShopItem)Singleton.shopData.GetShopItem("iap_hc_small");
        // The bank's plate is matched by the price string it shows.
        IAPShopItemPlate plate = bank.GetComponentsInChildren<IAPShopItemPlate>().Single(p => Shows(p, pack.GetPriceAsString()));

        // The first tap runs with the failing purchase result, so the failure popup shows and the
        // gold stays as it was.
        Tap(plate);
        Engine.Frame();
        Assert.True(Shows(Window<InfoPopup>(), "PURCHASE FAILED"));
        Assert.Equal(hard, stats.hardCurrency);

        Window<InfoPopup>().Close();
        // The finally block sets the result back to Failed even if the tap throws, so later tests
        // meet the failing result again.
        AGlucnTools.IAP.testPurchaseResult = GlucnPurchaseResult.Success;
        try
        {
            Tap(plate);
            Engine.Frame();
        }
        finally
        {
            AGlucnTools.IAP.testPurchaseResult = GlucnPurchaseResult.Failed;
        }
        Assert.Equal(hard + pack.amount, stats.hardCurrency);
        // The bank's own label shows the new gold balance.
        Assert.True(Shows(bank, UIUtil.FormatHcCurrencyString(hard + pack.amount, true)));
    }

    [Fact]
    public void AStoreOverrideChangesAPriceOnlyInsideItsTimeWindow()
    {
        TestGame.StartPastTutorial();
        // Builds an override with a single timing window and one item, the mauler at 900.
        Func<string, string, string> timed = (start, end) =>
            "<override><locales /><timings><timing start=\"" + start + "\" end=\"" + end + "\" /></timings>" +
            "<ShopConfig><items><weaponItem id=\"item_shotgun_mauler\" price=\"900\" /></items><groups /></ShopConfig></override>";
        Func<string, ShopConfig> apply = overrides =>
        {
            var xml = "<ShopOverride><overrides>" + overrides + "</overrides></ShopOverride>";
            // The XML is loaded from memory, and the override is applied to the live shop config,
            // returning a new config.
            var full = ShopOverrideFull.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            return full.Override(full, Singleton.shopData.shopConfig);
        };
        int price = Item("item_shotgun_mauler").price;

        // The window runs from a day ago to a day ahead in sortable format, so the price is 900
        // and more than 23 hours remain.
        var inside = (CommonShopItem)apply(timed(DateTime.Now.AddDays(-1).ToString("s"), DateTime.Now.AddDays(1).ToString("s"))).FindItemById("item_shotgun_mauler");
        Assert.Equal(900, inside.price);
        Assert.True(inside.overrideTimeLeft > TimeSpan.FromHours(23));
        // The shop's own item keeps its price; only the returned config carries the override.
        Assert.Equal(price, Item("item_shotgun_mauler").price);

        // A window wholly in the future, like one wholly in the past, leaves the normal price.
        var before = (CommonShopItem)apply(timed(DateTime.Now.AddDays(1).ToString("s"), DateTime.Now.AddDays(2).ToString("s"))).FindItemById("item_shotgun_mauler");
        var after = (CommonShopItem)apply(timed(DateTime.Now.AddDays(-2).ToString("s"), DateTime.Now.AddDays(-1).ToString("s"))).FindItemById("item_shotgun_mauler");
        Assert.Equal(price, before.price);
        Assert.Equal(price, after.price);
    }
}
