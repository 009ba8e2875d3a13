/*
 * Checks the rules the drawing tools rest on by calling the program's static helpers and a
 * ScriptableObject directly, with no scene built: polygon self-crossing, parallel lane offsets,
 * licence encryption keyed by a device uid, and style lookup.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using DrainPlan;
using UnityEngine;
using Xunit;

// Rules that the drawing jobs rest on, run through the program's own classes.
public class RulesTests
{
    [Fact]
    public void PolygonValidation_RefusesSelfCrossingAndAcceptsConcave()
    {
        // The bow tie's edges (0,0)-(2,2) and (2,0)-(0,2) cross at (1,1). The concave shape dents
        // in at (2,1) without crossing, and two points are not reported as broken.
        var bowTie = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 2), new Vector2(2, 0), new Vector2(0, 2) };
        var concave = new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(2, 1), new Vector2(0, 4) };
        Assert.True(PolygonValidation.IsShapeBroken(bowTie));
        Assert.False(PolygonValidation.IsShapeBroken(concave));
        Assert.False(PolygonValidation.IsShapeBroken(new List<Vector2> { Vector2.zero, Vector2.one }));
    }

    [Fact]
    public void ParallelLineMath_LanesAreSymmetricAroundTheCentreLine()
    {
        var centre = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(10, 0, 0) };
        // Two lanes around the y = 0 centre line come out at y -1 and +1, mirror images of each
        // other.
        var lanes = ParallelLineMath.BuildParallelLines(centre, 2, 1f, 2f, ParallelLineMath.Quality.Final);
        Assert.Equal(2, lanes.Count);
        Assert.Equal(-1f, lanes[0][0].y, 4);
        Assert.Equal(1f, lanes[1][1].y, 4);
        // One lane, or too few points, gives the centre line back unchanged.
        var single = ParallelLineMath.BuildParallelLines(centre, 1, 1f, 1f, ParallelLineMath.Quality.Preview);
        Assert.Single(single);
        Assert.Equal(centre, single[0]);
    }

    [Fact]
    public void LicenseCrypto_RoundTripsOnlyWithTheSameUid()
    {
        string cipher = LicenseCrypto.Encrypt("{\"licenseKey\":\"A\"}", "device-1");
        Assert.Equal("{\"licenseKey\":\"A\"}", LicenseCrypto.Decrypt(cipher, "device-1"));
        // A wrong uid derives another key: the padding check throws, or (rarely) the text comes out wrong.
        string other = null;
        try { other = LicenseCrypto.Decrypt(cipher, "device-2"); } catch (CryptographicException) { }
        Assert.NotEqual("{\"licenseKey\":\"A\"}", other);
    }

    [Fact]
    public void StyleLibrary_FirstDuplicateWinsAndUnknownIsNull()
    {
        var library = ScriptableObject.CreateInstance<StyleLibrary>();
        var first = new DrainConfig { drainStyle = DrainStyle.Gully, routingMode = ChamberRoutingMode.Center };
        var second = new DrainConfig { drainStyle = DrainStyle.Gully, routingMode = ChamberRoutingMode.Terminal };
        // The null entry is passed over, the first of the two Gully configs is returned, and a
        // style not in the list gives null.
        library.styles = new List<DrainConfig> { null, first, second };
        Assert.Same(first, library.GetStyle(DrainStyle.Gully));
        Assert.Null(library.GetStyle(DrainStyle.RWP));
    }
}
