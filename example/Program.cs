// The start: builds the objects that a scene would hold and runs frames through the engine stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using WandWars;

var logo = new GameObject("logo");
var title = new GameObject("title");
var splash = new GameObject("splash");
splash.SetActive(false);
var queue = splash.AddComponent<ObjectEnableQueue>();
queue.Queue = new List<ObjectEnableQueue.QueueItem>
{
    new ObjectEnableQueue.QueueItem { GameObject = logo, SecondsToNextItem = 1f, DisableDelay = 0.5f },
    new ObjectEnableQueue.QueueItem { GameObject = title, SecondsToNextItem = 1f, Disable = false },
};
splash.SetActive(true);
queue.StartQueue();
for (int frame = 0; frame < 150; frame++)
{
    FrameRunner.Step();
    if (frame % 30 == 0)
        Console.WriteLine("t={0:F2}s logo {1}, title {2}", Time.time, logo.activeSelf ? "on" : "off", title.activeSelf ? "on" : "off");
}
return FrameRunner.Errors.Count == 0 ? 0 : 1;
