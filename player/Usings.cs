// The namespaces every part of the player uses (the engine, its UI and events, TextMesh Pro), once for all its files.
global using TMPro;
global using UnityEngine;
global using UnityEngine.Events;
global using UnityEngine.EventSystems;
global using UnityEngine.UI;
