/*
 * Tests the Utci static helpers: the full calculation with input clamping, vapour pressure, the
 * split path that clamps air and humidity once per hour and passes the vapour pressure on, the
 * stress thresholds and the category names. Each clamped case must match Calc on pre-clamped
 * inputs exactly, through both paths.
 */
using Radiance;
using Xunit;

public class UtciTests
{
    [Fact]
    public void ComfortableDayIsNoThermalStress()
    {
        double utci = Utci.CalcCorrectBounds(25, 50, 1, 25);
        Assert.Equal(24.6, utci, 1);
        Assert.Equal("no thermal stress", Utci.CategoryName(Utci.ThermalStressCategory(utci)));
    }

    [Fact]
    public void VapourPressureAtFreezingIsTheSaturationPressure()
    {
        Assert.Equal(0.6112, Utci.VapourPressure(0, 100), 4);
        // At 20 °C and 50 % humidity the result is half the saturation pressure of about 2.339
        // kPa.
        Assert.Equal(2.339 / 2, Utci.VapourPressure(20, 50), 3);
    }

    [Theory]
    [InlineData(20, 50, 0.1, 20, 20, 50, 0.5, 20)]   // calm air reads as 0.5 m/s
    [InlineData(20, 50, 30, 20, 20, 50, 17, 20)]     // gale capped at 17 m/s
    [InlineData(20, 50, 2, -15, 20, 50, 2, -10)]     // MRT at most 30 below air
    [InlineData(20, 50, 2, 95, 20, 50, 2, 90)]       // MRT at most 70 above air
    [InlineData(60, 50, 2, 130, 50, 50, 2, 120)]     // air capped at 50, MRT bound follows it
    [InlineData(-60, 50, 2, -60, -50, 50, 2, -60)]   // air raised to -50
    [InlineData(20, 2, 2, 20, 20, 5, 2, 20)]         // humidity raised to 5 %
    [InlineData(20, 120, 2, 20, 20, 100, 2, 20)]     // humidity capped at 100 %
    public void CorrectBoundsClampsBeforeTheRegression(double air, double rh, double wind, double mrt,
        double clampedAir, double clampedRh, double clampedWind, double clampedMrt)
    {
        double expected = Utci.Calc(clampedAir, clampedRh, clampedWind, clampedMrt);
        Assert.Equal(expected, Utci.CalcCorrectBounds(air, rh, wind, mrt));

        // The hourly path clamps the air temperature and turns humidity into vapour pressure once;
        // CalcCorrectBoundsWithPa then clamps wind and MRT against that clamped air and must match
        // the direct path exactly.
        Utci.PrecomputeHourlyBounds(air, rh, out double airClamped, out double pa);
        Assert.Equal(clampedAir, airClamped);
        Assert.Equal(expected, Utci.CalcCorrectBoundsWithPa(airClamped, pa, wind, mrt));
    }

    [Fact]
    public void NanWeatherStaysNan()
    {
        // NaN passes through the clamping instead of being pulled to a bound.
        Assert.True(double.IsNaN(Utci.CalcCorrectBounds(double.NaN, 50, 2, 20)));
    }

    [Theory]
    [InlineData(-40.5, -5)]
    [InlineData(-40.0, -4)]
    [InlineData(-13.0, -2)]
    [InlineData(8.99, -1)]
    [InlineData(9.0, 0)]
    [InlineData(26.0, 1)]
    [InlineData(45.9, 3)]
    [InlineData(46.0, 4)]
    [InlineData(double.NaN, 4)]
    public void EachThresholdBelongsToTheWarmerCategory(double utci, int category)
    {
        // Each boundary (-40, 9, 26, 46) belongs to the warmer category, and NaN lands in the top
        // category, 4.
        Assert.Equal(category, Utci.ThermalStressCategory(utci));
    }

    [Fact]
    public void CategoriesHaveTheirScaleNames()
    {
        Assert.Equal("extreme cold stress", Utci.CategoryName(-5));
        Assert.Equal("strong heat stress", Utci.CategoryName(2));
        // A code beyond the range, such as 99, gets the top category's name.
        Assert.Equal("extreme heat stress", Utci.CategoryName(99));
    }
}
