/*
 * Runs the game as a console loop. Start builds the scene and runs one frame. Run then turns each
 * input line into a move, a destination, a host message or a VehicleManager click found by
 * reflection, and follows it with one frame. Screen prints a text snapshot of what is active.
 * Every command reads VehicleManager.instance and the other singletons set up by Scene.Build, so
 * Start must run before Run; the tests call both directly in the same way.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Does Unity's part at run time: builds the scene, runs the frames, turns typed lines into clicks
// and host messages, and prints what the screen shows.
public static class Program
{
    const float Frame = 1 / 60f;

    public static void Main()
    {
        Start();
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Run(line);
            }
            catch (Exception e) when (e is MissingMethodException || e is FormatException || e is IndexOutOfRangeException)
            {
                // Only an unknown click, an unparsable number or a missing word is reported here,
                // and the loop goes on; any other exception ends the program.
                Console.WriteLine("? " + e.Message);
            }
            Console.WriteLine(Screen());
        }
        Engine.Send("OnApplicationQuit");
    }

    public static void Start()
    {
        Scene.Build();
        // Stands in for the ad service.
        EventManager.StartListening("Show", () => Console.WriteLine("[ad shown]"));
        // One frame here lets each live behaviour's Start run before the first screen is printed.
        Engine.RunFrame(Frame);
    }

    // One typed line, then one frame.
    public static void Run(string line)
    {
        // A blank line gives no words, so words[0] throws IndexOutOfRangeException, which Main
        // reports.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        var vm = VehicleManager.instance;
        switch (words[0])
        {
            case "wait":
                // The count is Math.Round(seconds / Frame): wait 1 runs 60 frames, and wait 0.5
                // runs 30.
                for (int i = 0; i < Math.Round(Number(1) / Frame); i++)
                {
                    Engine.RunFrame(Frame);
                }
                break;
            case "drive":
                vm.CurrentVehicle.transform.position = new Vector3(Number(1), Number(2), Number(3));
                break;
            case "destination":
                // Cleared first so that destination none leaves no target at all.
                vm.ActiveDestination = null;
                if (words[1] != "none")
                {
                    var position = new Vector3(Number(1), Number(2), Number(3));
                    vm.ActiveDestination = new GameObject("Destination").transform;
                    vm.ActiveDestination.position = position;
                }
                break;
            case "unfocus":
                Engine.Send("OnApplicationFocus", false);
                break;
            case "background":
                Engine.Send("OnApplicationPause", true);
                break;
            default:
                var method = typeof(VehicleManager).GetMethod(words[0]) ?? throw new MissingMethodException("no such click: " + words[0]);
                // A Transform parameter gets PaintExit when the method name contains Paint, else
                // GarageExit. Every other parameter gets words[1] as an int, so BtnStyleClicked 2
                // passes 2.
                var parameters = method.GetParameters().Select(p => p.ParameterType == typeof(Transform)
                    ? (words[0].Contains("Paint") ? Scene.PaintExit : Scene.GarageExit)
                    : (object)int.Parse(words[1])).ToArray();
                // DoNotWrapExceptions lets an exception thrown inside the click reach Main's
                // filter as itself rather than as TargetInvocationException.
                method.Invoke(vm, System.Reflection.BindingFlags.DoNotWrapExceptions, null, parameters, null);
                break;
        }
        Engine.RunFrame(Frame);
    }

    static string Screen()
    {
        var vm = VehicleManager.instance;
        var spots = ActionLocationManager.instance;
        var car = vm.CurrentVehicle;
        // A root object prints as /name, because a null parent concatenates as empty.
        string Name(Component c) => c.transform.parent?.gameObject.name + "/" + c.gameObject.name;
        return string.Join(Environment.NewLine,
            "showing: " + string.Join(", ", Object.FindObjectsOfType<Canvas>().Select(c => c.gameObject.name)
                .Concat(new[] { spots.FuelLocation, spots.MaintenanceLocation, spots.FitnessLocation, spots.HungerLocation }.Where(s => s.activeSelf).Select(s => s.name))),
            $"car: {car.GetComponent<Car>().Name} at {car.transform.position}, MaxSpeed {car.MaxSpeed}" + (car.gameObject.activeSelf ? "" : " (hidden)"),
            "texts: " + string.Join(" | ", Object.FindObjectsOfType<Text>().Select(t => $"{Name(t)} {t.text}")),
            "gauges: " + string.Join(" | ", Object.FindObjectsOfType<Slider>().Select(s => $"{Name(s)} {s.value:0.###}")
                .Concat(new[] { vm.FuelPointer, vm.MaintenancePointer }.Select(p => $"{Name(p)} {p.transform.rotation.eulerAngles.z:0.#}"))
                .Concat(vm.Arrow.gameObject.activeSelf ? new[] { $"{Name(vm.Arrow)} {vm.Arrow.transform.localEulerAngles.z:0.#}" } : Array.Empty<string>())),
            "buttons: " + string.Join(" | ", Object.FindObjectsOfType<Button>().Select(b => Name(b) + (b.interactable ? "" : " (off)"))));
    }
}
