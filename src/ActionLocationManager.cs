/*
 * Holds the four refill-spot objects and shows or hides each through its own pair of methods. The
 * first instance to wake claims the static instance.
 */
using UnityEngine;

// Shows the refill spot in the world for each stat that VehicleManager finds low.
public class ActionLocationManager : MonoBehaviour
{
    public static ActionLocationManager instance;
    public GameObject FuelLocation, MaintenanceLocation, FitnessLocation, HungerLocation;

    private void Awake()
    {
        // Later instances leave it alone, which is why the tests reset instance to null before
        // building a new scene.
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Each method needs its field assigned, as Scene.Build does; a null field throws.
    /// </summary>
    public void ActivateFuel()
    {
        FuelLocation.SetActive(true);
    }

    public void DeactivateFuel()
    {
        FuelLocation.SetActive(false);
    }

    public void ActivateMaintainanace()
    {
        MaintenanceLocation.SetActive(true);
    }

    public void DeactivateMaintainanace()
    {
        MaintenanceLocation.SetActive(false);
    }

    public void ActivateFitness()
    {
        FitnessLocation.SetActive(true);
    }

    public void DeactivateFitness()
    {
        FitnessLocation.SetActive(false);
    }

    public void ActiveHunger()
    {
        HungerLocation.SetActive(true);
    }

    public void DeactivateHunger()
    {
        HungerLocation.SetActive(false);
    }
}
