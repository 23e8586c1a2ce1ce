using UnityEngine;

public class Car : MonoBehaviour
{
    public int CarID;
    public string Name;
    public int Price;
    public Sprite CarUIImage;
    public float TopSpeed, TopSpeedEmpty;
    // One sprite and one material for each paint style, in the same order.
    public Sprite[] CarVariants;
    public Material[] CarVariantsMaterials;
    public int PaintPrice;
    public int FuelCost, MaintenanceCost, FitnessCost, HungerCost;
}
