/*
 * Builds the whole scene in code and wires it into VehicleManager's fields: the camera, three
 * managers, four hidden refill spots, two exits, three car prefabs and the HUD, garage, paint and
 * menu canvases. Objects are later looked up by name and path, so the strings here must match
 * those lookups and the tests. Add and Child make the hierarchy, creating intermediate objects as
 * needed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Vehicles.Car;

// What the Unity scene and the car prefabs hold, with the names VehicleManager looks up.
// Art is blank placeholders: a Material or a Sprite is a name only.
public static class Scene
{
    public static Transform GarageExit, PaintExit;

    public static void Build()
    {
        new GameObject("Main Camera").AddComponent<Camera>().gameObject.AddComponent<AudioListener>();
        // EventManager's Awake sets its instance during AddComponent, so Program.Start can
        // register listeners right after Build.
        new GameObject("EventManager").AddComponent<EventManager>();
        var spots = new GameObject("ActionLocationManager").AddComponent<ActionLocationManager>();
        spots.FuelLocation = Spot("FuelStation");
        spots.MaintenanceLocation = Spot("Workshop");
        spots.FitnessLocation = Spot("Gym");
        spots.HungerLocation = Spot("Restaurant");
        // The exits sit at (20, 0, 5) and (-20, 0, 5); Program passes them to clicks that take a
        // Transform.
        GarageExit = At(new GameObject("GarageExit").transform, 20, 0, 5);
        PaintExit = At(new GameObject("PaintExit").transform, -20, 0, 5);

        var manager = new GameObject("VehicleManager");
        // StartPoint, at (0, 0.5, 0), is made before VehicleManager is added, because AddComponent
        // runs the new component's Awake at once.
        At(Child("StartPoint", manager.transform), 0, 0.5f, 0);
        var vm = manager.AddComponent<VehicleManager>();
        vm.AllMaterials = new[] { "Red", "Blue", "Green", "Black", "White" }.Select(n => new Material { name = n }).ToList();
        // Each prefab's index equals its CarID. Taxi 0 costs 0 with top speed 80, Sedan 1 costs 60
        // with 100, and Limousine 2 costs 250 with 120.
        vm.AllVehiclesPrefabs = new[] { MakeCar(0, "Taxi", 0, 80), MakeCar(1, "Sedan", 60, 100), MakeCar(2, "Limousine", 250, 120) }.ToList();

        var hud = new GameObject("HUD").AddComponent<Canvas>().transform;
        // These fields are set after AddComponent, so VehicleManager's Awake sees them unset. They
        // are in place by its Start, which the first frame runs.
        vm.FuelPointer = Add<Image>(hud, "FuelPointer");
        vm.MaintenancePointer = Add<Image>(hud, "MaintenancePointer");
        vm.HungerBar = Add<Slider>(hud, "HungerBar");
        vm.FitnessBar = Add<Slider>(hud, "FitnessBar");
        vm.txtMoney = Add<Text>(hud, "txtMoney");
        vm.txtWarning = Add<Text>(hud, "txtWarning");
        vm.Arrow = Add<Image>(hud, "Arrow");
        vm.txtDistance = Add<Text>(hud, "txtDistance");

        vm.GarageUI = new GameObject("GarageUI").AddComponent<Canvas>();
        // A path with a slash nests the Text under a panel made on the way. The garage uses
        // pricePanel and the paint shop PricePanel, and the tests look them up with these exact
        // spellings.
        foreach (var text in new[] { "txtMoney", "txtCarName", "pricePanel/txtPrice" })
        {
            Add<Text>(vm.GarageUI.transform, text);
        }
        Add<Image>(vm.GarageUI.transform, "ImgCar");
        Add<Button>(vm.GarageUI.transform, "btnBuy");
        Add<Button>(vm.GarageUI.transform, "btnApply");

        vm.PaintUI = new GameObject("PaintUI").AddComponent<Canvas>();
        Add<Text>(vm.PaintUI.transform, "txtMoney");
        Add<Text>(vm.PaintUI.transform, "PricePanel/txtPrice");
        Add<Image>(vm.PaintUI.transform, "ImgCar");
        for (int i = 0; i < 5; i++)
        {
            // Each style button also gets an Image, which the stub's Button.image returns.
            Add<Button>(vm.PaintUI.transform, "PanelStyles/btnStyle" + i).gameObject.AddComponent<Image>();
        }
        Add<Button>(vm.PaintUI.transform, "btnPaint");

        vm.MainMenuUI = new GameObject("MainMenuUI").AddComponent<Canvas>();
        foreach (var button in new[] { "btnStart", "btnGarage", "btnResume", "btnRestart" })
        {
            Add<Button>(vm.MainMenuUI.transform, "PanelButtons/" + button);
        }
        vm.MainMenuUI.transform.Find("PanelButtons/btnResume").gameObject.SetActive(false);
        vm.MainMenuUI.transform.Find("PanelButtons/btnRestart").gameObject.SetActive(false);
    }

    // A prefab: inactive, as a prefab asset is not in the scene.
    static CarController MakeCar(int id, string name, int price, float topSpeed)
    {
        var car = new GameObject(name).AddComponent<Car>();
        car.CarID = id;
        car.Name = name;
        car.Price = price;
        car.CarUIImage = new Sprite { name = name };
        car.TopSpeed = topSpeed;
        // TopSpeedEmpty is a quarter of the top speed: Taxi's 80 gives 20.
        car.TopSpeedEmpty = topSpeed / 4;
        // Each car has five styles, and sprite i and material i belong to style i, named like Taxi
        // style 3 and Taxi paint 3.
        car.CarVariants = Enumerable.Range(0, 5).Select(i => new Sprite { name = name + " style " + i }).ToArray();
        car.CarVariantsMaterials = Enumerable.Range(0, 5).Select(i => new Material { name = name + " paint " + i }).ToArray();
        car.PaintPrice = 30;
        car.FuelCost = 50;
        car.MaintenanceCost = 50;
        car.FitnessCost = 80;
        car.HungerCost = 30;
        car.gameObject.AddComponent<Rigidbody>();
        Add<MeshRenderer>(car.transform, "Model").material = car.CarVariantsMaterials[0];
        car.gameObject.SetActive(false);
        return car.gameObject.AddComponent<CarController>();
    }

    static GameObject Spot(string name)
    {
        var spot = new GameObject(name);
        spot.SetActive(false);
        return spot;
    }

    static Transform At(Transform transform, float x, float y, float z)
    {
        transform.position = new Vector3(x, y, z);
        return transform;
    }

    // Adds T to the object at path under parent, making the objects on the way that are missing.
    static T Add<T>(Transform parent, string path) where T : Component, new()
    {
        foreach (var name in path.Split('/'))
        {
            // An existing child is reused, so paths with the same first part, like
            // PanelButtons/..., share one PanelButtons object.
            parent = parent.Find(name) ?? Child(name, parent);
        }
        return parent.gameObject.AddComponent<T>();
    }

    static Transform Child(string name, Transform parent)
    {
        var child = new GameObject(name).transform;
        child.SetParent(parent);
        return child;
    }
}
