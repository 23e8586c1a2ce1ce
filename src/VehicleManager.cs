/*
 * Runs a driving game's car selection, needs meters, money, navigation arrow and garage and paint
 * shops, and saves them between sessions. Start clones every car prefab into a hidden pool, loads
 * saved data and places the selected car at the start point. Each frame, Update drains the fuel,
 * maintenance, fitness and hunger meters once per tick, switches utility locations on or off
 * through ActionLocationManager, caps the car's top speed when a meter is empty and refreshes the
 * HUD. The garage and paint screens share GarageUIIndex and ActiveMaterialIndexUI as preview
 * state, which is committed to ActiveCar or ActiveMaterialIndex only by their close or buy
 * handlers. Saving happens on focus loss, pause and quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Vehicles.Car;

public class VehicleManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance only, so a second manager leaves the existing reference
    /// in place.
    /// </summary>
    public static VehicleManager instance;
    public List<CarController> AllVehiclesPrefabs;
    public List<Material> AllMaterials;
    /// <summary>
    /// World height below which the current car counts as fallen and is sent back to StartPoint.
    /// </summary>
    public float YDeath = -4;
    /// <summary>
    /// Amounts taken from each meter per tick; with FuelRate 1 and TickTime 1, a full tank of 100
    /// empties after about 100 seconds.
    /// </summary>
    public float FuelRate = 1;
    public float MaintenanceRate = 0.4f;
    public float FitnessRate = 0.1f;
    public float HungerRate = 0.2f;
    public int Money = 100;
    /// <summary>
    /// Fraction of a full meter below which its utility location is activated; 0.9 means a meter
    /// under 90 shows it.
    /// </summary>
    public float UtilityAppearPercent = 0.9f;
    public Image FuelPointer, MaintenancePointer;
    public Slider HungerBar, FitnessBar;
    public Text txtMoney;
    public Text txtWarning;
    [HideInInspector]
    public Transform ActiveCustomer;

    [HideInInspector]
    public bool CustomerInCar;
    [HideInInspector]
    public Transform ActiveDestination;
    [HideInInspector]
    public int CurrentFare;
    /// <summary>
    /// Meters kept in the 0 to 100 range: Update clamps them at 0 and the fill methods set them
    /// back to 100.
    /// </summary>
    float Fuel = 100, Maintinance = 100, Fitness = 100, Hunger = 100;
    /// <summary>
    /// Seconds accumulated since the last meter tick, compared against TickTime.
    /// </summary>
    float TimeLapsed;
    float TickTime = 1;

    //Game Data
    string gameDataFileName = "P.bin";

    // car relevant
    List<CarController> AllVehicles;
    /// <summary>
    /// Indexes the cloned pool with ActiveCar, so ActiveCar must stay within AllVehicles' bounds.
    /// </summary>
    public CarController CurrentVehicle {
        get {
            return AllVehicles[ActiveCar];
        }
    }

    /// <summary>
    /// Index into AllVehicles and AllVehiclesPrefabs, which share an order because Start clones
    /// prefabs in sequence.
    /// </summary>
    private int ActiveCar;
    /// <summary>
    /// Committed paint index into the car's CarVariantsMaterials, applied when the paint screen
    /// closes.
    /// </summary>
    private int ActiveMaterialIndex;
    // UI relevant
    
    private int ActiveMaterialIndexUI;
    public Canvas GarageUI;
    public Canvas PaintUI;
    public Canvas MainMenuUI;
    public Image Arrow;
    public Text txtDistance;
    Transform StartPoint;
    /// <summary>
    /// Car being shown in the garage, wrapped to stay between 0 and AllVehicles.Count - 1.
    /// </summary>
    private int GarageUIIndex;
    /// <summary>
    /// Holds CarID values from each Car component, not list indices; the garage compares against
    /// these IDs.
    /// </summary>
    private List<int> OwnedCars;
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }
    private void Start()
    {
        // Requires a child named StartPoint; spawning, respawning and ActivateCurrenCar all move
        // cars to it.
        StartPoint = transform.Find("StartPoint");
        AllVehicles = new List<CarController>();
        foreach (var item in AllVehiclesPrefabs)
        {
            // Each prefab gets one hidden clone, so only one car is active at a time.
            var vehicle = Instantiate(item.gameObject);
            vehicle.SetActive(false);
            AllVehicles.Add(vehicle.GetComponent<CarController>());
        }
        GarageUI.gameObject.SetActive(false);
        PaintUI.gameObject.SetActive(false);
        // Loading runs after the pool exists, so a loaded ActiveCar can be used by CurrentVehicle
        // straight away.
        LoadPlayerData();
        // With no save file, OwnedCars is still null here, so the player starts owning only CarID
        // 0.
        if (OwnedCars == null)
        {
            OwnedCars = new List<int>();
            OwnedCars.Add(0);
        }
        CurrentVehicle.transform.position = StartPoint.position;
        MainMenuUI.gameObject.SetActive(true);
    }

    public void PlayBtnClicked()
    {
        MainMenuUI.gameObject.SetActive(false);
        ActivateCurrenCar();
    }

    private void Update()
    {
        // Checked every frame, so the respawn coroutine starts on every frame in which the car is
        // still below YDeath.
        if (CurrentVehicle.transform.position.y < YDeath)
        {
            StartCoroutine(RespawnDelay());
        }
        // Each tick resets the timer to 0, discarding any overshoot, so ticks can come slightly
        // later than TickTime.
        if (TimeLapsed >= TickTime)
        {
            TimeLapsed = 0;
            Fuel -= FuelRate;
            Maintinance -= MaintenanceRate;
            Fitness -= FitnessRate;
            Hunger -= HungerRate;
            if (Fuel < 0)
            {
                Fuel = 0;
            }
            if (Maintinance < 0)
            {
                Maintinance = 0;
            }
            if (Fitness < 0)
            {
                Fitness = 0;
            }
            if (Hunger < 0)
            {
                Hunger = 0;
            }

            // Each meter's fraction is compared separately; for example Fuel 85 gives 0.85 < 0.9,
            // so the fuel location is activated.
            if (Fuel / 100 < UtilityAppearPercent)
            {
                ActionLocationManager.instance.ActivateFuel();
            } else
            {
                ActionLocationManager.instance.DeactivateFuel();
            }

            if (Maintinance / 100 < UtilityAppearPercent)
            {
                ActionLocationManager.instance.ActivateMaintainanace();
            }
            else
            {
                ActionLocationManager.instance.DeactivateMaintainanace();
            }

            if (Fitness / 100 < UtilityAppearPercent)
            {
                ActionLocationManager.instance.ActivateFitness();
            }
            else
            {
                ActionLocationManager.instance.DeactivateFitness();
            }

            if (Hunger / 100 < UtilityAppearPercent)
            {
                ActionLocationManager.instance.ActiveHunger();
            }
            else
            {
                ActionLocationManager.instance.DeactivateHunger();
            }
        }
        // Time.deltaTime is 0 while the game is paused with timeScale 0, so meters stop draining.
        TimeLapsed += Time.deltaTime;
        // Any single empty meter lowers the speed cap to TopSpeedEmpty; refilling all four brings
        // back TopSpeed on the next frame.
        if (Maintinance <= 0 || Fuel <= 0 || Fitness <= 0 || Hunger <= 0)
        {
            CurrentVehicle.MaxSpeed = CurrentVehicle.GetComponent<Car>().TopSpeedEmpty;
        }
        else
        {
            CurrentVehicle.MaxSpeed = CurrentVehicle.GetComponent<Car>().TopSpeed;
        }
        UpdateMainGUI();

        //Arrow and distance update
        if (ActiveDestination != null)
        {
            Arrow.gameObject.SetActive(true);
            txtDistance.gameObject.SetActive(true);
            Debug.Log(Camera.main.WorldToScreenPoint(ActiveDestination.position).ToString());
            var dir = ActiveDestination.position - CurrentVehicle.transform.position;
            // Signed angle around the world up axis between the heading to the destination and the
            // car's forward direction, used as the arrow's screen rotation.
            float angle = Vector3.SignedAngle(dir, CurrentVehicle.transform.forward, Vector3.up);
            print(angle.ToString());
            Arrow.transform.localEulerAngles = new Vector3(0, 0, angle);
            // Shows the straight-line distance rounded to whole world units.
            txtDistance.text = Mathf.RoundToInt(Vector3.Distance(CurrentVehicle.transform.position, ActiveDestination.position)).ToString();
        }
        else
        {
            Arrow.gameObject.SetActive(false);
            txtDistance.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Bars use the meter as a 0 to 1 fraction; pointers map it to an angle from -180 (empty) to 0
    /// (full), so Fuel 50 gives -90 degrees.
    /// </summary>
    void UpdateMainGUI()
    {
        txtMoney.text = Money.ToString();
        HungerBar.value = Hunger / 100;
        FitnessBar.value = Fitness / 100;
        FuelPointer.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -180 + ((Fuel / 100) * 180)));
        MaintenancePointer.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -180 + ((Maintinance / 100) * 180)));

        // Cleared first so the warning lists only the meters that are empty on this frame.
        txtWarning.text = string.Empty;
        if (Fuel <= 0)
        {
            txtWarning.text += "Fuel  ";
        }
        if (Maintinance <= 0)
        {
            txtWarning.text += "Maintenance  ";
        }
        if (Hunger <= 0)
        {
            txtWarning.text += "Hungery  ";
        }
        if (Fitness <= 0)
        {
            txtWarning.text += "Fitness  ";
        }
    }

    /// <summary>
    /// The reset runs right away when the coroutine starts; the two-second wait comes after it and
    /// does nothing further.
    /// </summary>
    private IEnumerator RespawnDelay()
    {
        CurrentVehicle.transform.position = StartPoint.position;
        CurrentVehicle.transform.rotation = Quaternion.Euler(Vector3.zero);
        // Velocities are cleared so the car does not keep its falling momentum after being moved.
        CurrentVehicle.GetComponent<Rigidbody>().velocity = Vector3.zero;
        CurrentVehicle.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        CurrentVehicle.gameObject.SetActive(true);

        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// Hides the driven car while the garage is open and always starts browsing from the first car.
    /// </summary>
    public void OpenGarage(Transform ExitPoint)
    {
        CurrentVehicle.gameObject.SetActive(false);
        GarageUI.gameObject.SetActive(true);
        GarageUIIndex = 0;
        UpdateGarageUI();
    }
    
    public void OpenGarageMainMenu()
    {
        MainMenuUI.gameObject.SetActive(false);
        GarageUI.gameObject.SetActive(true);
        GarageUIIndex = 0;
        UpdateGarageUI();
    }

    public void RepositionCar()
    {
        StartCoroutine(RespawnDelay());
    }

    /// <summary>
    /// Selects whatever car the garage is showing, resets its paint index, then moves it from
    /// StartPoint to ExitPoint.
    /// </summary>
    public void CloseGarage(Transform ExitPoint)
    {
        // The "Show" event is raised only when an EventManager exists in the scene.
        if (EventManager.instance != null)
        {
            EventManager.TriggerEvent("Show");
            print("Show Ad");
        }
        ActiveCar = GarageUIIndex;
        ActiveMaterialIndex = 0;
        ActivateCurrenCar();
        CurrentVehicle.transform.position = ExitPoint.position;
        CurrentVehicle.gameObject.SetActive(true);
        GarageUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches cars directly by pool index, putting the new car at StartPoint.
    /// </summary>
    public void ChangeCar(int index)
    {        
        ActiveCar = index;
        ActivateCurrenCar();
    }

    /// <summary>
    /// Wraps around, so with three cars, index 2 moves to 0; the left button wraps 0 to 2.
    /// </summary>
    public void GarageRightButton()
    {
        GarageUIIndex++;
        if (GarageUIIndex >= AllVehicles.Count)
        {
            GarageUIIndex = 0;
        }
        UpdateGarageUI();
    }
    public void GarageLeftButton()
    {
        GarageUIIndex--;
        if (GarageUIIndex < 0)
        {
            GarageUIIndex = AllVehicles.Count - 1;
        }
        UpdateGarageUI();
    }

    /// <summary>
    /// Looks up child objects by name under GarageUI, so renaming txtMoney, ImgCar, txtCarName,
    /// pricePanel/txtPrice, btnBuy or btnApply breaks this method.
    /// </summary>
    void UpdateGarageUI()
    {
        var txtMoney = GarageUI.transform.Find("txtMoney").GetComponent<Text>();
        txtMoney.text = Money.ToString();

        var ImgCar = GarageUI.transform.Find("ImgCar").GetComponent<Image>();
        ImgCar.sprite = AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().CarUIImage;

        var txtCarName = GarageUI.transform.Find("txtCarName").GetComponent<Text>();
        var txtCarPrice = GarageUI.transform.Find("pricePanel/txtPrice").GetComponent<Text>();

        txtCarName.text = AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().Name;
        txtCarPrice.text = AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().Price.ToString();

        if (OwnedCars.Contains(AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().CarID))
        {
            txtCarPrice.text = "Owned";
        }

        var btnBuy = GarageUI.transform.Find("btnBuy").GetComponent<Button>();
        // Buy is enabled only when the car is affordable and its CarID is not yet owned; Apply is
        // enabled only for owned cars.
        if (AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().Price > Money || OwnedCars.Contains(AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().CarID))
        {
            btnBuy.interactable = false;
        } else
        {
            btnBuy.interactable = true;
        }
        var btnApply = GarageUI.transform.Find("btnApply").GetComponent<Button>();
        if (OwnedCars.Contains(AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().CarID))
        {
            btnApply.interactable = true;
        }
        else
        {
            btnApply.interactable = false;
        }
    }

    /// <summary>
    /// Rechecks the price but not ownership; the Buy button's interactable state set in
    /// UpdateGarageUI keeps owned cars from being bought again.
    /// </summary>
    public void BtnBuyClicked()
    {
        if (AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().Price <= Money)
        {
            OwnedCars.Add(AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().CarID);
            Money -= AllVehiclesPrefabs[GarageUIIndex].GetComponent<Car>().Price;
            UpdateGarageUI();
        }
    }

    public void OpenPaint(Transform ExitPoint)
    {
        // Cars with CarID 2 never open the paint screen.
        if (CurrentVehicle.GetComponent<Car>().CarID == 2)
        {
            return;
        }
        // The preview starts from the currently bought paint.
        ActiveMaterialIndexUI = ActiveMaterialIndex;
        CurrentVehicle.gameObject.SetActive(false);
        PaintUI.gameObject.SetActive(true);
        UpdatePaintUI();
    }

    public void ClosePaint(Transform ExitPoint)
    {
        if (EventManager.instance != null)
        {
            EventManager.TriggerEvent("Show");
            print("Show Ad");
        }
        CurrentVehicle.transform.position = ExitPoint.position;
        CurrentVehicle.gameObject.SetActive(true);
        PaintUI.gameObject.SetActive(false);
        // Applies the committed paint, so a previewed style that was not bought is not kept on the
        // car.
        CurrentVehicle.transform.Find("Model").GetComponent<MeshRenderer>().material = CurrentVehicle.GetComponent<Car>().CarVariantsMaterials[ActiveMaterialIndex];
    }

    public void ChangePaint(int index)
    {
        // Uses the shared AllMaterials list, not the car's own CarVariantsMaterials.
        CurrentVehicle.transform.Find("Model").GetComponent<MeshRenderer>().material = AllMaterials[index];
    }

    void UpdatePaintUI()
    {
        var ImgCar = PaintUI.transform.Find("ImgCar").GetComponent<Image>();
        ImgCar.sprite = CurrentVehicle.GetComponent<Car>().CarVariants[ActiveMaterialIndexUI];

        var txtPrice = PaintUI.transform.Find("PricePanel/txtPrice").GetComponent<Text>();
        txtPrice.text = CurrentVehicle.GetComponent<Car>().PaintPrice.ToString();

        var txtMoney = PaintUI.transform.Find("txtMoney").GetComponent<Text>();
        txtMoney.text = Money.ToString();

        var panelStyles = PaintUI.transform.Find("PanelStyles");
        List<Button> buttons = panelStyles.GetComponentsInChildren<Button>().ToList();
        // Fills exactly the first five style buttons, so PanelStyles needs at least five buttons
        // and the car at least five CarVariants.
        for (int i = 0; i < 5; i++)
        {
            buttons[i].image.sprite = CurrentVehicle.GetComponent<Car>().CarVariants[i];
        }
        var btnPaint = PaintUI.transform.Find("btnPaint").GetComponent<Button>();
        // Painting is enabled only when PaintPrice is at most Money.
        if (CurrentVehicle.GetComponent<Car>().PaintPrice > Money)
        {
            btnPaint.interactable = false;
        }
        else
        {
            btnPaint.interactable = true;
        }
    }

    public void BtnStyleClicked(int Index)
    {
        ActiveMaterialIndexUI = Index;
        UpdatePaintUI();
    }

    /// <summary>
    /// Spends money without its own check; affordability is enforced only by btnPaint's
    /// interactable state set in UpdatePaintUI.
    /// </summary>
    public void BtnBuyStyleClicked()
    {
        Money -= CurrentVehicle.GetComponent<Car>().PaintPrice;
        ActiveMaterialIndex = ActiveMaterialIndexUI;
        UpdatePaintUI();
    }

    /// <summary>
    /// Stopping timeScale freezes physics and meter drain, and the menu swaps Start and Garage for
    /// Resume and Restart.
    /// </summary>
    public void BtnPauseClicked()
    {
        Time.timeScale = 0;
        FindObjectOfType<AudioListener>().enabled = false;
        MainMenuUI.gameObject.SetActive(true);
        MainMenuUI.transform.Find("PanelButtons/btnStart").gameObject.SetActive(false);
        MainMenuUI.transform.Find("PanelButtons/btnGarage").gameObject.SetActive(false);

        MainMenuUI.transform.Find("PanelButtons/btnResume").gameObject.SetActive(true);
        MainMenuUI.transform.Find("PanelButtons/btnRestart").gameObject.SetActive(true);
    }

    public void BtnContinueClicked()
    {
        Time.timeScale = 1;
        FindObjectOfType<AudioListener>().enabled = true;
        MainMenuUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Restores time and audio, then puts the current car back at StartPoint; meters and money keep
    /// their current values.
    /// </summary>
    public void BtnRestartClicked()
    {
        Time.timeScale = 1;
        FindObjectOfType<AudioListener>().enabled = true;
        PlayBtnClicked();
    }

    /// <summary>
    /// Hides every pooled car first so that only the current one is active.
    /// </summary>
    public void ActivateCurrenCar()
    {
        foreach (var item in AllVehicles)
        {
            item.gameObject.SetActive(false);
        }
        CurrentVehicle.transform.position = StartPoint.position;
        CurrentVehicle.gameObject.SetActive(true);
    }
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            SavePlayerData();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SavePlayerData();
        }
    }

    private void OnApplicationQuit()
    {
        SavePlayerData();
    }

    /// <summary>
    /// Stores the data as JSON text in the persistent data folder, overwriting any earlier save.
    /// </summary>
    private void SavePlayerData()
    {
        string fullFileName = Path.Combine(Application.persistentDataPath, gameDataFileName);
        PlayerData pData = new PlayerData
        {
            Money = Money,
            Fuel = Fuel,
            Maintinance = Maintinance,
            Fitness = Fitness,
            Hunger = Hunger,
            OwnedCar = OwnedCars,
            ActiveCar = ActiveCar,
            ActiveMaterialIndex = ActiveMaterialIndex
        };
        string saveData = JsonUtility.ToJson(pData);
        File.WriteAllText(fullFileName, saveData);
    }


    /// <summary>
    /// If the file is missing, fields keep their initial values: Money 100, all meters at 100, car
    /// 0 and paint 0.
    /// </summary>
    private void LoadPlayerData()
    {
        string fullFileName = Path.Combine(Application.persistentDataPath, gameDataFileName);
        if (File.Exists(fullFileName))
        {
            string savedData = File.ReadAllText(fullFileName);
            PlayerData pData = JsonUtility.FromJson<PlayerData>(savedData);
            Money = pData.Money;
            Fuel = pData.Fuel;
            Maintinance = pData.Maintinance;
            Fitness = pData.Fitness;
            Hunger = pData.Hunger;
            OwnedCars = pData.OwnedCar;
            ActiveCar = pData.ActiveCar;
            ActiveMaterialIndex = pData.ActiveMaterialIndex;
        }
    }

    public void AddMoney(int money)
    {
        Money += money;
    }

    /// <summary>
    /// Cost scales with the current level, rounded to a whole amount: Maintinance 40 with a
    /// MaintenanceCost of 50 gives 0.4 × 50 = 20. If Money is short, nothing changes.
    /// </summary>
    public void MaintenanceFill()
    {
        float result = Maintinance / 100;
        int cost = Mathf.RoundToInt(result * CurrentVehicle.GetComponent<Car>().MaintenanceCost);
        if (Money >= cost)
        {
            Money -= cost;
            Maintinance = 100;
        }

    }
    
    public void FitnessFill()
    {
        float result = Fitness / 100;
        int cost = Mathf.RoundToInt(result * CurrentVehicle.GetComponent<Car>().FitnessCost);
        if (Money >= cost)
        {
            Money -= cost;
            Fitness = 100;
        }

    }

    public void HungerFill()
    {
        float result = Hunger / 100;
        int cost = Mathf.RoundToInt(result * CurrentVehicle.GetComponent<Car>().HungerCost);
        if (Money >= cost)
        {
            Money -= cost;
            Hunger = 100;
        }

    }

    /// <summary>
    /// Same scaling as the other fills: Fuel 25 with a FuelCost of 30 gives 7.5, which rounds to 8.
    /// </summary>
    public void FuelFill()
    {
        float result = Fuel / 100;
        int cost = Mathf.RoundToInt(result * CurrentVehicle.GetComponent<Car>().FuelCost);
        if (Money >= cost)
        {
            Money -= cost;
            Fuel = 100;
        }

    }
}
