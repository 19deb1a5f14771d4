// The host: loads the mod as MelonLoader does and runs it from a scenario on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using UnityEngine.XR;

// The tests run the program many times in one process.
Physics.bodies.Clear();
Camera.main = null;
InputDevices.pluggedIn.Clear();
// The one right-hand feature map; trigger and grip write into it even before a hand line plugs it
// in, and the device reads as invalid until then.
Dictionary<object, object> hand = new Dictionary<object, object>();

// The mod class is found through the assembly's MelonInfo attribute and built with its
// parameterless constructor, and OnInitializeMelon runs once before any frame.
Type modType = Assembly.Load("UltimateTelekinesis2").GetCustomAttribute<MelonInfoAttribute>().Type;
MelonMod mod = (MelonMod)Activator.CreateInstance(modType);
mod.OnInitializeMelon();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ');
    // Every word is parsed, so numbers line up with words by index, and a word that is not a
    // number gives 0: "camera 10 0 0 root" gives 0, 10, 0, 0, 0.
    float[] numbers = words.Select(word => float.TryParse(word, CultureInfo.InvariantCulture, out float number) ? number : 0).ToArray();
    switch (words[0])
    {
        case "camera":
            Camera.main = new Camera();
            Camera.main.transform.position = new Vector3(numbers[1], numbers[2], numbers[3]);
            Camera.main.transform.parent = words.Contains("root") ? null : new Transform { position = Camera.main.transform.position };
            break;
        case "hand":
            InputDevices.pluggedIn[XRNode.RightHand] = hand;
            hand[CommonUsages.devicePosition] = new Vector3(numbers[1], numbers[2], numbers[3]);
            hand[CommonUsages.deviceRotation] = new Quaternion(numbers[4], numbers[5], numbers[6], numbers[7]);
            break;
        case "body":
            Physics.bodies.Add(new Rigidbody { name = words[1], position = new Vector3(numbers[2], numbers[3], numbers[4]), isKinematic = words.Contains("kinematic"), useGravity = !words.Contains("nogravity") });
            break;
        case "trigger":
            hand[CommonUsages.triggerButton] = numbers[1] == 1;
            break;
        case "grip":
            hand[CommonUsages.gripButton] = numbers[1] == 1;
            break;
        case "run":
            // Each frame sets the step, lets the mod update, then moves the bodies, so the mod
            // sees positions from the step before; bodies print once, after all frames.
            for (int frame = 0; frame < numbers[1]; frame++)
            {
                Time.deltaTime = numbers[2];
                mod.OnUpdate();
                Physics.Simulate(Time.deltaTime);
            }

            PrintBodies();
            break;
    }
}

// The bodies print once more after unloading, so a scenario's last lines show their state once the
// mod is gone.
mod.OnDeinitializeMelon();
PrintBodies();

void PrintBodies()
{
    foreach (Rigidbody body in Physics.bodies)
    {
        Console.WriteLine($"{body.name} at {body.position} moving {body.velocity} gravity {(body.useGravity ? "on" : "off")}");
    }
}
