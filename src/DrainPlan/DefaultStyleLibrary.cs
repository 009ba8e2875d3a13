/*
 * Turns a fixed table of rows into chamber configs: CreateStyles walks Entries in order and builds
 * one new DrainConfig per row, and Create wraps that list in a new StyleLibrary instance. Each row
 * sets only the style, sewer type, size, scale mode and routing mode. Placement type, colour and
 * display size are the same for every config. Both methods build new objects on every call, so a
 * caller can edit what it gets without changing the table or any other library made from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DrainPlan
{
    /// <summary>
    /// The entries of the StyleLibrary asset that the drawing canvas uses: one DrainConfig per
    /// chamber style the library offers (every DrainStyle but None, which has no entry). Sizes are
    /// in millimetres; all symbols are black.
    /// </summary>
    public static class DefaultStyleLibrary
    {
        // style, sewer type, size (mm), scale mode, routing mode
        private static readonly (DrainStyle style, SewerType sewer, Vector2 size, ScaleMode scale, ChamberRoutingMode routing)[] Entries =
        {
            (DrainStyle.MH_Square_Filled,    SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.MH_Circle_Filled,    SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.MH_Triangle_Filled,  SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.MH_Square_Outline,   SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.MH_Circle_Outline,   SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.MH_Triangle_Outline, SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.MH_Ringed_Filled,    SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.MH_Ringed_Outline,   SewerType.Auto,  new Vector2(1200f, 1200f), ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.IC_Square_Filled,    SewerType.Auto,  new Vector2(450f, 450f),   ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.IC_Circle_Filled,    SewerType.Auto,  new Vector2(450f, 450f),   ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.IC_Rect_Filled,      SewerType.Auto,  new Vector2(600f, 450f),   ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.IC_Square_Outline,   SewerType.Auto,  new Vector2(450f, 450f),   ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.IC_Circle_Outline,   SewerType.Auto,  new Vector2(450f, 450f),   ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.IC_Rect_Outline,     SewerType.Auto,  new Vector2(600f, 450f),   ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.Gully,               SewerType.Storm, new Vector2(450f, 450f),   ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.YardGully,           SewerType.Storm, new Vector2(450f, 450f),   ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.SinkGully,           SewerType.Foul,  new Vector2(450f, 450f),   ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.RWP,                 SewerType.Storm, new Vector2(100f, 100f),   ScaleMode.Fixed,        ChamberRoutingMode.Terminal),
            (DrainStyle.SVP,                 SewerType.Foul,  new Vector2(110f, 110f),   ScaleMode.Fixed,        ChamberRoutingMode.Terminal),
            (DrainStyle.SK,                  SewerType.Foul,  new Vector2(300f, 300f),   ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.WC,                  SewerType.Foul,  new Vector2(400f, 600f),   ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.Sink,                SewerType.Foul,  new Vector2(300f, 300f),   ScaleMode.Fixed,        ChamberRoutingMode.Terminal),
            (DrainStyle.Toilet,              SewerType.Foul,  new Vector2(400f, 600f),   ScaleMode.Fixed,        ChamberRoutingMode.Terminal),
            (DrainStyle.Bath,                SewerType.Foul,  new Vector2(700f, 1700f),  ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.Shower,              SewerType.Foul,  new Vector2(900f, 900f),   ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.Outfall,             SewerType.Auto,  new Vector2(600f, 600f),   ScaleMode.Free,         ChamberRoutingMode.Terminal),
            (DrainStyle.Channel,             SewerType.Storm, new Vector2(1000f, 150f),  ScaleMode.Free,         ChamberRoutingMode.LinearPorts),
            (DrainStyle.RoddingEye,          SewerType.Auto,  new Vector2(150f, 150f),   ScaleMode.Fixed,        ChamberRoutingMode.Terminal),
            (DrainStyle.Lamphole,            SewerType.Auto,  new Vector2(150f, 150f),   ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.HydroBrake,          SewerType.Storm, new Vector2(1200f, 1200f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.Interceptor,         SewerType.Auto,  new Vector2(1200f, 2400f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.SepticTank,          SewerType.Foul,  new Vector2(2000f, 3000f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.Soakaway,            SewerType.Storm, new Vector2(2000f, 2000f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.Attenuation,         SewerType.Storm, new Vector2(3000f, 2000f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.ControlChamber,      SewerType.Storm, new Vector2(1200f, 1200f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.PenstockChamber,     SewerType.Storm, new Vector2(1200f, 1200f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.NoneReturnValve,     SewerType.Auto,  new Vector2(600f, 600f),   ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.OilSeperator,        SewerType.Storm, new Vector2(1500f, 3000f), ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.GreaseTrap,          SewerType.Foul,  new Vector2(600f, 900f),   ScaleMode.Free,         ChamberRoutingMode.Center),
            (DrainStyle.CatchPit,            SewerType.Storm, new Vector2(1050f, 1050f), ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.SiltTrap,            SewerType.Storm, new Vector2(1050f, 1050f), ScaleMode.DiameterOnly, ChamberRoutingMode.Center),
            (DrainStyle.Point,               SewerType.Auto,  new Vector2(300f, 300f),   ScaleMode.Fixed,        ChamberRoutingMode.Center),
            (DrainStyle.Node,                SewerType.Auto,  new Vector2(200f, 200f),   ScaleMode.Fixed,        ChamberRoutingMode.Center),
        };

        /// <summary>The library's entries, in a new list of new configs.</summary>
        public static List<DrainConfig> CreateStyles()
        {
            // A new list on each call, so the caller owns it; Entries itself is only read here and
            // never changed.
            List<DrainConfig> styles = new List<DrainConfig>();
            // The loop keeps table order, so the list holds 43 configs in the same order as the
            // rows: index 0 is MH_Square_Filled and index 42 is Node.
            foreach (var e in Entries)
            {
                // Copies one row into a new config. styleSizeMM keeps the row's (width, height) in
                // millimetres, so IC_Rect_Filled gets (600, 450) and Bath gets (700, 1700). At the
                // 14.4 world units per 1000 mm used by DrainagePreviewHandler, a 1200 mm manhole
                // is 17.28 units wide. DisplaySizemm is always zero and styleColor is always
                // black. PlacementType is Chamber for every row, including terminal fittings such
                // as Gully or WC and the LinearPorts Channel.
                styles.Add(new DrainConfig
                {
                    drainStyle = e.style,
                    sewerType = e.sewer,
                    placementType = PlacementType.Chamber,
                    styleColor = Color.black,
                    styleSizeMM = e.size,
                    DisplaySizemm = Vector2.zero,
                    scaleMode = e.scale,
                    routingMode = e.routing
                });
            }
            // Nothing is filtered, so every row appears in the list whatever its sewer type or
            // routing mode.
            return styles;
        }

        /// <summary>A StyleLibrary holding the entries, as the asset would load.</summary>
        public static StyleLibrary Create()
        {
            // CreateInstance makes the library in memory only; this call does not write it to disk
            // as an asset.
            StyleLibrary library = ScriptableObject.CreateInstance<StyleLibrary>();
            library.name = "StyleLibrary";
            // A fresh list from CreateStyles, so two libraries made by Create share no DrainConfig
            // objects, and a change to one library's style leaves the other alone.
            library.styles = CreateStyles();
            // The caller keeps the instance; nothing here holds a reference to it.
            return library;
        }
    }
}
