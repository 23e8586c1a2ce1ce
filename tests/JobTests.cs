/*
 * Drives the game through Program.Run just as typed commands would, then checks the state of
 * VehicleManager, the canvases and the save file. Each test gets its own instance, so the
 * constructor rebuilds the scene and Dispose deletes the temporary save folder. Parallel runs are
 * off because the scene, the singletons, Time and the save path are all static. Helpers read the
 * car, the gauges and the UI by the names Scene gives them.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Vehicles.Car;
using Object = UnityEngine.Object;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as example/ does, on a new scene with a save folder of its own.
public class JobTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets a fresh temporary folder, removed
    /// with its contents in Dispose.
    /// </summary>
    readonly string saves = Directory.CreateTempSubdirectory().FullName;
    int adsShown;

    public JobTests() => Start();

    public void Dispose() => Directory.Delete(saves, true);

    void Start()
    {
        // The scene list and the singletons are static, and each Awake keeps only the first
        // instance. Without clearing them here, the new scene's managers would be ignored.
        Engine.NewScene();
        VehicleManager.instance = null;
        ActionLocationManager.instance = null;
        EventManager.instance = null;
        // Time.timeScale is static too, so it is reset in case an earlier test changed it.
        Time.timeScale = 1;
        // Set before Program.Start, so any save loaded at start comes from this test's folder.
        Application.persistentDataPath = saves;
        Program.Start();
        // Added after Program.Start's console listener, so a Show runs both and adsShown counts
        // the ads.
        EventManager.StartListening("Show", () => adsShown++);
    }

    /// <summary>
    /// Each line also runs one frame, as typed input would.
    /// </summary>
    static void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            Program.Run(line);
        }
    }

    static VehicleManager Vm => VehicleManager.instance;
    static CarController Car => Vm.CurrentVehicle;
    static Vector3 StartPoint => Vm.transform.Find("StartPoint").position;
    static string Text(Canvas canvas, string path) => canvas.transform.Find(path).GetComponent<Text>().text;
    static bool Clickable(Canvas canvas, string path) => canvas.transform.Find(path).GetComponent<Button>().interactable;
    static float FuelGauge => Vm.FuelPointer.transform.rotation.eulerAngles.z;
    /// <summary>
    /// Maps the pointer's z angle from -180..0 to fuel 0..100: a gauge of -19.8 gives (180 - 19.8)
    /// / 1.8 = 89.
    /// </summary>
    static float Fuel => (180 + FuelGauge) / 1.8f;
    static bool Shows(Func<ActionLocationManager, GameObject> spot) => spot(ActionLocationManager.instance).activeSelf;

    [Fact]
    public void StartSpawnsCarsHiddenAndShowsTheMenuWithCar0Owned()
    {
        // Prefabs are inactive and FindObjectsOfType skips objects inactive in the hierarchy, so
        // finding no Car also means the current car starts hidden.
        Assert.Empty(Object.FindObjectsOfType<Car>());
        Assert.False(Vm.GarageUI.gameObject.activeSelf || Vm.PaintUI.gameObject.activeSelf);
        Assert.True(Vm.MainMenuUI.gameObject.activeSelf);
        Assert.Equal(0, Car.GetComponent<Car>().CarID);
        Assert.Equal(StartPoint, Car.transform.position);
        Assert.Equal(100, Vm.Money);
        Do("OpenGarageMainMenu");
        Assert.Equal("Owned", Text(Vm.GarageUI, "pricePanel/txtPrice"));
    }

    [Fact]
    public void PlayShowsOnlyTheCurrentCarAtStartPoint()
    {
        Do("drive 5 0 5", "PlayBtnClicked");
        Assert.False(Vm.MainMenuUI.gameObject.activeSelf);
        Assert.Same(Car.GetComponent<Car>(), Object.FindObjectsOfType<Car>().Single());
        Assert.Equal(StartPoint, Car.transform.position);
    }

    [Fact]
    public void StatsFallOncePerSecondAndRefillSpotsShowBelowTheThreshold()
    {
        Do("PlayBtnClicked", "wait 1");
        Assert.Equal(0.998f, Vm.HungerBar.value, 4);
        Assert.Equal(0.999f, Vm.FitnessBar.value, 4);
        Do("wait 11");
        Assert.Equal(89, Fuel, 3);
        Assert.True(Shows(s => s.FuelLocation));
        Assert.False(Shows(s => s.MaintenanceLocation) || Shows(s => s.FitnessLocation) || Shows(s => s.HungerLocation));
        Do("AddMoney 100", "FuelFill", "wait 1");
        Assert.False(Shows(s => s.FuelLocation));
    }

    [Fact]
    public void StatsStopAtZeroWhereTheWarningNamesThemAndTheSpeedIsCapped()
    {
        Do("PlayBtnClicked", "wait 103");
        Assert.Equal(-180, FuelGauge);
        Assert.Equal("100", Vm.txtMoney.text);
        // Warning texts are compared exactly: each name is followed by two spaces, in the order
        // Fuel, Maintenance, Hungery, Fitness.
        Assert.Equal("Fuel  ", Vm.txtWarning.text);
        // Taxi's empty cap is 80 / 4 = 20, as set in Scene.MakeCar.
        Assert.Equal(Car.GetComponent<Car>().TopSpeedEmpty, Car.MaxSpeed);
        Do("FuelFill");
        Assert.Equal(0, FuelGauge);
        Assert.Equal(Car.GetComponent<Car>().TopSpeed, Car.MaxSpeed);
        Do("wait 410");
        Assert.Equal("Fuel  Maintenance  Hungery  ", Vm.txtWarning.text);
        Do("wait 600");
        Assert.Equal("Fuel  Maintenance  Hungery  Fitness  ", Vm.txtWarning.text);
        Assert.Equal(0, Vm.HungerBar.value);
    }

    [Fact]
    public void TheArrowPointsAtTheDestinationAndHidesWithoutOne()
    {
        Do("PlayBtnClicked", "destination 10 0.5 0");
        Assert.Equal(-90, Vm.Arrow.transform.localEulerAngles.z, 3);
        // StartPoint and the destination are both at height 0.5, so the straight distance is 10.
        Assert.Equal("10", Vm.txtDistance.text);
        Do("destination none");
        Assert.False(Vm.Arrow.gameObject.activeSelf || Vm.txtDistance.gameObject.activeSelf);
    }

    [Fact]
    public void AFallenOrRepositionedCarIsBackUprightAtStartPoint()
    {
        Do("PlayBtnClicked", "drive 3 -5 3");
        Assert.Equal(StartPoint, Car.transform.position);
        Car.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
        Car.GetComponent<Rigidbody>().velocity = Vector3.forward;
        Do("drive 30 0 40", "RepositionCar");
        Assert.Equal(StartPoint, Car.transform.position);
        Assert.Equal(Vector3.zero, Car.transform.rotation.eulerAngles);
        Assert.Equal(Vector3.zero, Car.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void TheGarageBrowsesBothWaysAndEnablesBuyOrApply()
    {
        Do("PlayBtnClicked", "OpenGarage");
        Assert.False(Car.gameObject.activeSelf);
        Assert.Equal("Taxi", Text(Vm.GarageUI, "txtCarName"));
        Assert.False(Clickable(Vm.GarageUI, "btnBuy"));
        Assert.True(Clickable(Vm.GarageUI, "btnApply"));
        // Browsing wraps: left from Taxi (0) gives Limousine (2), then right twice goes from 2 to
        // 0 to 1, Sedan.
        Do("GarageLeftButton");
        Assert.Equal("Limousine", Text(Vm.GarageUI, "txtCarName"));
        Assert.Equal("250", Text(Vm.GarageUI, "pricePanel/txtPrice"));
        Assert.False(Clickable(Vm.GarageUI, "btnBuy"));
        Do("GarageRightButton", "GarageRightButton");
        Assert.Equal("Sedan", Text(Vm.GarageUI, "txtCarName"));
        Assert.Equal("100", Text(Vm.GarageUI, "txtMoney"));
        // Sedan's 60 is within the 100 held and Limousine's 250 is not, which decides btnBuy.
        Assert.True(Clickable(Vm.GarageUI, "btnBuy"));
        Assert.False(Clickable(Vm.GarageUI, "btnApply"));
    }

    [Fact]
    public void BuyingTakesThePriceAndATooDearCarIsRefused()
    {
        // Left once reaches Limousine, which at 250 is refused with money still 100. Left again
        // reaches Sedan, and buying it leaves 100 - 60 = 40.
        Do("OpenGarageMainMenu", "GarageLeftButton", "BtnBuyClicked");
        Assert.Equal(100, Vm.Money);
        Do("GarageLeftButton", "BtnBuyClicked");
        Assert.Equal(40, Vm.Money);
        Assert.Equal("Owned", Text(Vm.GarageUI, "pricePanel/txtPrice"));
        Assert.False(Clickable(Vm.GarageUI, "btnBuy"));
        Assert.True(Clickable(Vm.GarageUI, "btnApply"));
    }

    [Fact]
    public void LeavingTheGarageDrivesOutTheCarShownAndShowsAnAd()
    {
        // Closing the paint shop and closing the garage each show one ad, hence 2 at the end.
        Do("PlayBtnClicked", "OpenPaint", "BtnStyleClicked 2", "BtnBuyStyleClicked", "ClosePaint");
        Do("OpenGarage", "GarageRightButton", "BtnBuyClicked", "CloseGarage");
        Assert.Equal("Sedan", Object.FindObjectsOfType<Car>().Single().Name);
        Assert.Equal(Scene.GarageExit.position, Car.transform.position);
        Assert.False(Vm.GarageUI.gameObject.activeSelf);
        Assert.Equal(2, adsShown);
        Do("OpenPaint");
        // The newly bought Sedan shows style 0, not the style bought for Taxi.
        Assert.Equal("Sedan style 0", Vm.PaintUI.transform.Find("ImgCar").GetComponent<Image>().sprite.name);
        Do("ChangeCar 0");
        Assert.Equal("Taxi", Object.FindObjectsOfType<Car>().Single().Name);
    }

    [Fact]
    public void ThePaintShopSellsTheStyleShownAndPutsItOnWhenLeaving()
    {
        Do("PlayBtnClicked", "OpenPaint", "BtnStyleClicked 3");
        Assert.Equal("Taxi style 3", Vm.PaintUI.transform.Find("ImgCar").GetComponent<Image>().sprite.name);
        Assert.Equal("30", Text(Vm.PaintUI, "PricePanel/txtPrice"));
        Do("BtnBuyStyleClicked");
        // 100 minus the style's price of 30.
        Assert.Equal("70", Text(Vm.PaintUI, "txtMoney"));
        // Money drops to 70 - 50 = 20, below the price of 30, so btnPaint turns off.
        Do("AddMoney -50", "BtnStyleClicked 1");
        Assert.False(Clickable(Vm.PaintUI, "btnPaint"));
        Do("ClosePaint");
        var model = Car.transform.Find("Model").GetComponent<MeshRenderer>();
        // Leaving applies the bought style 3, not style 1, which was shown last.
        Assert.Equal("Taxi paint 3", model.material.name);
        Assert.Equal(Scene.PaintExit.position, Car.transform.position);
        Assert.Equal(1, adsShown);
        Do("ChangePaint 1");
        // ChangePaint takes its material from AllMaterials rather than from the car's own
        // variants.
        Assert.Same(Vm.AllMaterials[1], model.material);
    }

    [Fact]
    public void ThePaintShopNeverOpensForCarId2()
    {
        Do("PlayBtnClicked", "ChangeCar 2", "OpenPaint");
        Assert.False(Vm.PaintUI.gameObject.activeSelf);
        Assert.True(Car.gameObject.activeSelf);
    }

    [Fact]
    public void PauseFreezesTheGameUntilContinueOrRestart()
    {
        Do("PlayBtnClicked", "BtnPauseClicked", "wait 5");
        Assert.Equal(0, FuelGauge);
        Assert.False(Object.FindObjectOfType<AudioListener>().enabled);
        var buttons = Vm.MainMenuUI.GetComponentsInChildren<Button>().Select(b => b.gameObject.name);
        // GetComponentsInChildren skips inactive children, so the hidden start and garage buttons
        // are not listed.
        Assert.Equal(new[] { "btnResume", "btnRestart" }, buttons);
        Do("BtnContinueClicked", "wait 1");
        Assert.True(FuelGauge < 0);
        Assert.True(Object.FindObjectOfType<AudioListener>().enabled);
        Do("drive 30 0 40", "AddMoney 5", "BtnPauseClicked", "BtnRestartClicked", "wait 1");
        Assert.Equal(StartPoint, Car.transform.position);
        // Restart puts the car back but keeps the money: 100 + 5 = 105.
        Assert.Equal(105, Vm.Money);
        Assert.True(FuelGauge < -1);
    }

    [Fact]
    public void ProgressIsSavedOnFocusLossPauseAndQuitAndLoadedAtTheNextStart()
    {
        var file = Path.Combine(saves, "P.bin");
        Do("unfocus");
        Assert.True(File.Exists(file));
        File.Delete(file);
        Do("background");
        Assert.True(File.Exists(file));
        // Buying the Sedan for 60 and a style for 30 leaves 100 - 60 - 30 = 10, which is checked
        // after the restart.
        Do("PlayBtnClicked", "wait 1", "OpenGarage", "GarageRightButton", "BtnBuyClicked", "CloseGarage", "OpenPaint", "BtnStyleClicked 2", "BtnBuyStyleClicked", "ClosePaint");
        Engine.Send("OnApplicationQuit");
        Assert.Contains("\"OwnedCar\":[0,1]", File.ReadAllText(file));
        var fuel = FuelGauge;
        // A second Start rebuilds the scene over the same save folder, so the state comes back
        // from the file.
        Start();
        Assert.Equal(10, Vm.Money);
        Assert.Equal("Sedan", Car.GetComponent<Car>().Name);
        Assert.Equal(fuel, FuelGauge);
        Do("OpenPaint");
        Assert.Equal("Sedan style 2", Vm.PaintUI.transform.Find("ImgCar").GetComponent<Image>().sprite.name);
        Do("OpenGarageMainMenu", "GarageRightButton");
        Assert.Equal("Owned", Text(Vm.GarageUI, "pricePanel/txtPrice"));
    }

    [Fact]
    public void RefillsChargeForWhatIsLeftAndNeedEnoughMoney()
    {
        Do("PlayBtnClicked", "wait 11", "FuelFill", "MaintenanceFill");
        Assert.Equal(100 - 45 - 48, Vm.Money);
        Assert.Equal(100, Fuel, 3);
        // With 7 left, neither refill goes through, so the money and both bars stay unchanged.
        Do("FitnessFill", "HungerFill");
        Assert.Equal(7, Vm.Money);
        Assert.Equal(0.99f, Vm.FitnessBar.value, 4);
        Assert.Equal(0.98f, Vm.HungerBar.value, 4);
    }

    [Fact]
    public void FaresAddMoney()
    {
        // AddMoney is called by reflection as a click, and its int comes from the second word.
        Do("AddMoney 25");
        Assert.Equal(125, Vm.Money);
    }
}
