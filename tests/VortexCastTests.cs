/*
 * Checks that Encode and TryDecode give back a fired or charging cast unchanged, and that
 * TryDecode refuses each malformed value and leaves the out cast at default.
 */
using System;
using UnityEngine;
using Xunit;

namespace VortexCannon.Tests;

public class VortexCastTests
{
    [Fact]
    public void EncodeThenTryDecodeGivesTheCastBack()
    {
        foreach (var fired in new[] { false, true })
        {
            // The level holds the separator '|' and must still come back whole.
            var cast = new VortexCast(Guid.NewGuid(), fired, new Vector3(1.1f, -2f, 3.3f),
                new Vector3(0f, 0.6f, 0.8f), "Level|B");
            Assert.True(VortexCast.TryDecode(cast.Encode(), out var decoded));
            Assert.Equal(cast, decoded);
        }
    }

    [Fact]
    public void TryDecodeRefusesEachKindOfBadValue()
    {
        const string id = "0123456789abcdef0123456789abcdef";
        // A 32-digit hex id, a P or F flag, three center numbers, three direction numbers and the
        // level.
        const string good = id + "|P|0|1|2|0|0|1|Level";
        Assert.True(VortexCast.TryDecode(good, out _));
        // One bad part each: empty, too long, no level, non-hex id, empty Guid, unknown flag,
        // blank level, NaN, a far center, a direction of length 2.
        foreach (var bad in new[]
        {
            "", good + new string('x', 512), id + "|P|0|1|2|0|0|1", "zz" + good[2..],
            Guid.Empty.ToString("N") + "|P|0|1|2|0|0|1|Level", id + "|X|0|1|2|0|0|1|Level",
            id + "|F|0|1|2|0|0|1| ", id + "|P|NaN|1|2|0|0|1|Level", id + "|P|1e6|0|0|0|0|1|Level",
            id + "|P|0|1|2|0|0|2|Level",
        })
        {
            Assert.False(VortexCast.TryDecode(bad, out var cast), bad);
            Assert.Equal(default, cast);
        }
    }
}
