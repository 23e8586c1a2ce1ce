using System;
using System.Collections.Generic;

// The save file: its field names are the keys VehicleManager writes and reads.
[Serializable]
public class PlayerData
{
    public int Money;
    public float Fuel, Maintinance, Fitness, Hunger;
    public List<int> OwnedCar;
    public int ActiveCar;
    public int ActiveMaterialIndex;
}
