/*
 * Evaluates the UTCI regression polynomial from air temperature, relative humidity, wind speed and
 * mean radiant temperature, and maps a result to a stress category and its name. Calc converts
 * humidity to vapour pressure and evaluates the polynomial with no limits. CalcCorrectBounds first
 * clamps air temperature and humidity through PrecomputeHourlyBounds, then clamps MRT and wind in
 * CalcCorrectBoundsWithPa. Because the clamping is split this way, a caller can run the hourly
 * step and its exponential once and reuse both outputs for many wind and MRT samples. All three
 * UTCI entry points end in CalcWithPa, which takes vapour pressure in kPa instead of humidity.
 * ThermalStressCategory returns an integer from -5 to 4, and CategoryName turns that integer into
 * text.
 */
namespace Radiance;

/// <summary>
/// Universal Thermal Climate Index (UTCI) — Fiala et al., 2012.
///
/// <para>
/// A C# port of the UTCI regression polynomial. The wind-speed bounds
/// give the simplified "Correct Bounds" variant: wind is clamped to
/// 0.5–17 m/s and the mean radiant temperature to Tair-30 … Tair+70 °C.
/// </para>
/// </summary>
public static class Utci
{
    /// <summary>UTCI (°C) for air temperature, relative humidity (%), wind
    /// speed (m/s) and mean radiant temperature (°C). No clamping.</summary>
    public static double Calc(double airTempC, double relHumidityPct, double windSpeed, double meanRadiantTempC)
    {
        // The polynomial uses humidity only as vapour pressure in kPa, so RH is converted first
        // using the raw air temperature. An RH of 0 gives a vapour pressure of 0.
        double vp = VapourPressure(airTempC, relHumidityPct);
        // No bounds are applied on this path. A wind of 30 m/s or an MRT 100 °C above the air goes
        // straight into the sixth-power terms.
        return CalcWithPa(airTempC, vp, windSpeed, meanRadiantTempC);
    }

    /// <summary>
    /// Simplified Correct-Bounds UTCI. 
    /// Clamps air temperature to –50…50.0 °C, relative humidity to 5–100 %, 
    /// wind speed to 0.5–17 m/s, and mean radiant temperature to Tair-30…Tair+70 °C before computing UTCI.
    /// </summary>
    public static double CalcCorrectBounds(double airTempC, double relHumidityPct, double windSpeed, double meanRadiantTempC)
    {
        // Precompute the vapour pressure and clamped air temperature for 
        // the current hour.
        PrecomputeHourlyBounds(airTempC, relHumidityPct, out double clampedAirTempC, out double vapourPressure);

        // The clamped air temperature is passed on in place of the raw one, so both the MRT window
        // and the MRT-minus-air difference are measured from it. For air at 60 °C and MRT at 60
        // °C, the polynomial sees 50 °C and a difference of 10.
        return CalcCorrectBoundsWithPa(clampedAirTempC, vapourPressure, windSpeed, meanRadiantTempC);
    }

    /// <summary>
    /// Precompute the hourly bounds-clamped air temperature (°C) and vapour
    /// pressure (kPa), performing the clamps of <see cref="CalcCorrectBounds"/>
    /// once per weather hour rather than for every point-time.
    /// </summary>
    public static void PrecomputeHourlyBounds(double airTempC, double relHumidityPct,
        out double airTempClampedC, out double vapourPressure)
    {
        // Exactly -50 and 50 pass unchanged. A NaN fails both tests and stays NaN.
        double clampedAir = airTempC;
        if (airTempC < -50.0)
        {
            clampedAir = -50.0;
        }
        else if (airTempC > 50.0)
        {
            clampedAir = 50.0;
        }

        // Humidity is clamped independently of temperature. For example, 2 % becomes 5 % and 120 %
        // becomes 100 %, so the vapour pressure is computed from a humidity no higher than
        // saturation.
        double clampedRh = relHumidityPct;

        if (relHumidityPct < 5.0)
        {
            clampedRh = 5.0;
        }
        else if (relHumidityPct > 100.0)
        {
            clampedRh = 100.0;
        }

        // Both outputs come from the same clamped temperature. CalcCorrectBoundsWithPa needs that
        // pair together: pairing this vapour pressure with the raw air temperature would not
        // reproduce CalcCorrectBounds.
        airTempClampedC = clampedAir;
        vapourPressure = VapourPressure(clampedAir, clampedRh);
    }

    /// <summary>
    /// Correct-Bounds UTCI from a precomputed clamped air temperature (°C) and
    /// vapour pressure (kPa); only the wind-speed and mean-radiant-temperature
    /// arguments vary per sample in MRT accumulation. Matches
    /// <see cref="CalcCorrectBounds"/> bit-for-bit for the same inputs.
    /// </summary>
    public static double CalcCorrectBoundsWithPa(double airTempClampedC, double vapourPressure,
        double windSpeed, double meanRadiantTempC)
    {
        // Use the clamped air temp as the baseline for the radiant temperature bounds
        double clampedMrt = meanRadiantTempC;
        // The MRT window moves with the clamped air temperature. With air at 20 °C, an MRT of 100
        // °C gives a difference of 80 and becomes 90, and an MRT of -15 °C gives -35 and becomes
        // -10. Differences of exactly -30 or 70 are kept as they are.
        if (meanRadiantTempC - airTempClampedC < -30.0)
        {
            clampedMrt = airTempClampedC - 30.0;
        }
        else if (meanRadiantTempC - airTempClampedC > 70.0)
        {
            clampedMrt = airTempClampedC + 70.0;
        }

        // Wind is clamped after MRT and separately from it. For example, 20 m/s becomes 17 and 0.2
        // m/s becomes 0.5, while exactly 0.5 or 17 passes unchanged.
        double clampedWind = windSpeed;

        if (windSpeed > 17.0)
        {
            clampedWind = 17.0;
        }
        else if (windSpeed < 0.5)
        {
            clampedWind = 0.5;
        }

        // Air temperature and vapour pressure are passed through untouched, because this method
        // clamps only MRT and wind. Their bounds therefore depend on the caller having used
        // PrecomputeHourlyBounds.
        return CalcWithPa(airTempClampedC, vapourPressure, clampedWind, clampedMrt);
    }

    /// <summary>
    /// Vapour pressure (kPa) from air temperature (°C) and %RH.
    /// All exponential operators are confined to this single per-timestep function.
    /// </summary>
    public static double VapourPressure(double airTempC, double relHumidityPct)
    {
        // The formula takes kelvin; at 0 °C it gives the saturation pressure of 0.6112 kPa.
        double airTempK = airTempC + 273.15;
        // The powers are built by repeated multiplication rather than Math.Pow, so the exponential
        // and the logarithm below are the only transcendental calls.
        double airTKPow2 = airTempK * airTempK;
        double airTKPow3 = airTKPow2 * airTempK;
        double airTKPow4 = airTKPow3 * airTempK;

        // The exponential gives the saturation pressure in pascals. Scaling by 0.00001 × RH
        // divides by 1000 to get kPa and by 100 for the percentage, so 0 °C at 50 % gives about
        // 0.6112 × 0.5 ≈ 0.306 kPa. The result scales linearly with RH.
        return (Math.Exp(2.7150305 * Math.Log(airTempK) +
                    (-2836.5744 / airTKPow2) +
                    (-6028.076559 / airTempK) +
                    19.54263612 +
                    (-0.02737830188 * airTempK) +
                    (1.6261698E-5 * airTKPow2) +
                    (7.0229056E-10 * airTKPow3) +
                    (-1.8680009E-13 * airTKPow4)) * 0.00001 * relHumidityPct);
    }

    /// <summary>Core UTCI polynomial given a precomputed vapour pressure (kPa),
    /// evaluated term by term from precomputed powers of each input.</summary>
    public static double CalcWithPa(double airTempC, double pa, double windSpeed, double meanRadiantTempC)
    {
        // The polynomial is fitted to MRT minus air temperature rather than to MRT itself, so a
        // negative value means the surroundings are colder than the air. All four inputs are used
        // exactly as given, so any clamping has to happen before this call.
        double airTempDeltaMrt = meanRadiantTempC - airTempC;
        double airTemp = airTempC;
        double wind = windSpeed;
        double VPa = pa;

        // Each power is the previous power times the base, so only multiplications are needed. If
        // an input is zero, all its powers are zero and every term containing it drops out.
        double airTempPow2 = airTemp * airTemp;
        double airTempPow3 = airTempPow2 * airTemp;
        double airTempPow4 = airTempPow3 * airTemp;
        double airTempPow5 = airTempPow4 * airTemp;
        double airTempPow6 = airTempPow5 * airTemp;

        // Wind arrives raw from Calc, while the Correct-Bounds path limits it to 0.5–17 m/s first.
        // That limit keeps windPow6 at most 17^6, about 24.1 million.
        double windPow2 = wind * wind;
        double windPow3 = windPow2 * wind;
        double windPow4 = windPow3 * wind;
        double windPow5 = windPow4 * wind;
        double windPow6 = windPow5 * wind;

        // The MRT difference can be negative, and its odd powers keep that sign. Under the
        // Correct-Bounds limits it lies in -30…70, so its sixth power reaches about 1.18e11.
        double airTempDeltaMrtPow2 = airTempDeltaMrt * airTempDeltaMrt;
        double airTempDeltaMrtPow3 = airTempDeltaMrtPow2 * airTempDeltaMrt;
        double airTempDeltaMrtPow4 = airTempDeltaMrtPow3 * airTempDeltaMrt;
        double airTempDeltaMrtPow5 = airTempDeltaMrtPow4 * airTempDeltaMrt;
        double airTempDeltaMrtPow6 = airTempDeltaMrtPow5 * airTempDeltaMrt;

        // Vapour pressure must be in kPa here. Passing hPa or Pa instead would multiply vpaPow6 by
        // 10^6 or 10^18.
        double vpaPow2 = VPa * VPa;
        double vpaPow3 = vpaPow2 * VPa;
        double vpaPow4 = vpaPow3 * VPa;
        double vpaPow5 = vpaPow4 * VPa;
        double vpaPow6 = vpaPow5 * VPa;

        // The result is the air temperature plus an offset. The offset starts with a constant and
        // air-temperature-only terms, then adds cross terms grouped by wind, MRT difference and
        // vapour-pressure power, as the inline comments mark. Floating-point addition is not
        // associative, so reordering the terms can change the last bits of the result.
        return airTemp + 0.607562052
               + -0.0227712343 * airTemp + 0.000806470249 * airTempPow2 + -0.000154271372 * airTempPow3
               + -3.24651735e-06 * airTempPow4 + 7.32602852e-08 * airTempPow5 + 1.35959073e-09 * airTempPow6
               // wind
               + -2.2583652 * wind + 0.0880326035 * airTemp * wind + 0.00216844454 * airTempPow2 * wind
               + -1.53347087e-05 * airTempPow3 * wind + -5.72983704e-07 * airTempPow4 * wind + -2.55090145e-09 * airTempPow5 * wind
               + -0.751269505 * windPow2 + -0.00408350271 * airTemp * windPow2 + -5.21670675e-05 * airTempPow2 * windPow2
               + 1.94544667e-06 * airTempPow3 * windPow2 + 1.14099531e-08 * airTempPow4 * windPow2
               + 0.158137256 * windPow3 + -6.57263143e-05 * airTemp * windPow3 + 2.22697524e-07 * airTempPow2 * windPow3
               + -4.16117031e-08 * airTempPow3 * windPow3
               + -0.0127762753 * windPow4 + 9.66891875e-06 * airTemp * windPow4 + 2.52785852e-09 * airTempPow2 * windPow4
               + 0.000456306672 * windPow5 + -1.74202546e-07 * airTemp * windPow5
               + -5.91491269e-06 * windPow6
               // mean radiant temperature difference
               + 0.398374029 * airTempDeltaMrt + 0.000183945314 * airTemp * airTempDeltaMrt + -0.00017375451 * airTempPow2 * airTempDeltaMrt
               + -7.60781159e-07 * airTempPow3 * airTempDeltaMrt + 3.77830287e-08 * airTempPow4 * airTempDeltaMrt + 5.43079673e-10 * airTempPow5 * airTempDeltaMrt
               + -0.0200518269 * wind * airTempDeltaMrt + 0.000892859837 * airTemp * wind * airTempDeltaMrt
               + 3.45433048e-06 * airTempPow2 * wind * airTempDeltaMrt + -3.77925774e-07 * airTempPow3 * wind * airTempDeltaMrt
               + -1.69699377e-09 * airTempPow4 * wind * airTempDeltaMrt
               + 0.000169992415 * windPow2 * airTempDeltaMrt + -4.99204314e-05 * airTemp * windPow2 * airTempDeltaMrt
               + 2.47417178e-07 * airTempPow2 * windPow2 * airTempDeltaMrt + 1.07596466e-08 * airTempPow3 * windPow2 * airTempDeltaMrt
               + 8.49242932e-05 * windPow3 * airTempDeltaMrt + 1.35191328e-06 * airTemp * windPow3 * airTempDeltaMrt
               + -6.21531254e-09 * airTempPow2 * windPow3 * airTempDeltaMrt
               + -4.99410301e-06 * windPow4 * airTempDeltaMrt + -1.89489258e-08 * airTemp * windPow4 * airTempDeltaMrt
               + 8.15300114e-08 * windPow5 * airTempDeltaMrt
               + 0.00075504309 * airTempDeltaMrtPow2 + -5.65095215e-05 * airTemp * airTempDeltaMrtPow2
               + -4.52166564e-07 * airTempPow2 * airTempDeltaMrtPow2 + 2.46688878e-08 * airTempPow3 * airTempDeltaMrtPow2
               + 2.42674348e-10 * airTempPow4 * airTempDeltaMrtPow2
               + 0.00015454725 * wind * airTempDeltaMrtPow2 + 5.2411097e-06 * airTemp * wind * airTempDeltaMrtPow2
               + -8.75874982e-08 * airTempPow2 * wind * airTempDeltaMrtPow2 + -1.50743064e-09 * airTempPow3 * wind * airTempDeltaMrtPow2
               + -1.56236307e-05 * windPow2 * airTempDeltaMrtPow2 + -1.33895614e-07 * airTemp * windPow2 * airTempDeltaMrtPow2
               + 2.49709824e-09 * airTempPow2 * windPow2 * airTempDeltaMrtPow2
               + 6.51711721e-07 * windPow3 * airTempDeltaMrtPow2 + 1.94960053e-09 * airTemp * windPow3 * airTempDeltaMrtPow2
               + -1.00361113e-08 * windPow4 * airTempDeltaMrtPow2
               + -1.21206673e-05 * airTempDeltaMrtPow3 + -2.1820366e-07 * airTemp * airTempDeltaMrtPow3
               + 7.51269482e-09 * airTempPow2 * airTempDeltaMrtPow3 + 9.79063848e-11 * airTempPow3 * airTempDeltaMrtPow3
               + 1.25006734e-06 * wind * airTempDeltaMrtPow3 + -1.81584736e-09 * airTemp * wind * airTempDeltaMrtPow3
               + -3.52197671e-10 * airTempPow2 * wind * airTempDeltaMrtPow3
               + -3.3651463e-08 * windPow2 * airTempDeltaMrtPow3 + 1.35908359e-10 * airTemp * windPow2 * airTempDeltaMrtPow3
               + 4.1703262e-10 * windPow3 * airTempDeltaMrtPow3
               + -1.30369025e-09 * airTempDeltaMrtPow4 + 4.13908461e-10 * airTemp * airTempDeltaMrtPow4
               + 9.22652254e-12 * airTempPow2 * airTempDeltaMrtPow4
               + -5.08220384e-09 * wind * airTempDeltaMrtPow4 + -2.24730961e-11 * airTemp * wind * airTempDeltaMrtPow4
               + 1.17139133e-10 * windPow2 * airTempDeltaMrtPow4
               + 6.62154879e-10 * airTempDeltaMrtPow5 + 4.0386326e-13 * airTemp * airTempDeltaMrtPow5
               + 1.95087203e-12 * wind * airTempDeltaMrtPow5
               + -4.73602469e-12 * airTempDeltaMrtPow6
               // vapour pressure
               + 5.12733497 * VPa + -0.312788561 * airTemp * VPa + -0.0196701861 * airTempPow2 * VPa
               + 0.00099969087 * airTempPow3 * VPa + 9.51738512e-06 * airTempPow4 * VPa + -4.66426341e-07 * airTempPow5 * VPa
               + 0.548050612 * wind * VPa + -0.00330552823 * airTemp * wind * VPa + -0.0016411944 * airTempPow2 * wind * VPa
               + -5.16670694e-06 * airTempPow3 * wind * VPa + 9.52692432e-07 * airTempPow4 * wind * VPa
               + -0.0429223622 * windPow2 * VPa + 0.00500845667 * airTemp * windPow2 * VPa
               + 1.00601257e-06 * airTempPow2 * windPow2 * VPa + -1.81748644e-06 * airTempPow3 * windPow2 * VPa
               + -0.00125813502 * windPow3 * VPa + -0.000179330391 * airTemp * windPow3 * VPa
               + 2.34994441e-06 * airTempPow2 * windPow3 * VPa
               + 0.000129735808 * windPow4 * VPa + 1.2906487e-06 * airTemp * windPow4 * VPa
               + -2.28558686e-06 * windPow5 * VPa
               + -0.0369476348 * airTempDeltaMrt * VPa + 0.00162325322 * airTemp * airTempDeltaMrt * VPa
               + -3.1427968e-05 * airTempPow2 * airTempDeltaMrt * VPa + 2.59835559e-06 * airTempPow3 * airTempDeltaMrt * VPa
               + -4.77136523e-08 * airTempPow4 * airTempDeltaMrt * VPa
               + 0.0086420339 * wind * airTempDeltaMrt * VPa + -0.000687405181 * airTemp * wind * airTempDeltaMrt * VPa
               + -9.13863872e-06 * airTempPow2 * wind * airTempDeltaMrt * VPa + 5.15916806e-07 * airTempPow3 * wind * airTempDeltaMrt * VPa
               + -3.59217476e-05 * windPow2 * airTempDeltaMrt * VPa + 3.28696511e-05 * airTemp * windPow2 * airTempDeltaMrt * VPa
               + -7.10542454e-07 * airTempPow2 * windPow2 * airTempDeltaMrt * VPa
               + -1.243823e-05 * windPow3 * airTempDeltaMrt * VPa + -7.385844e-09 * airTemp * windPow3 * airTempDeltaMrt * VPa
               + 2.20609296e-07 * windPow4 * airTempDeltaMrt * VPa
               + -0.00073246918 * airTempDeltaMrtPow2 * VPa + -1.87381964e-05 * airTemp * airTempDeltaMrtPow2 * VPa
               + 4.80925239e-06 * airTempPow2 * airTempDeltaMrtPow2 * VPa + -8.7549204e-08 * airTempPow3 * airTempDeltaMrtPow2 * VPa
               + 2.7786293e-05 * wind * airTempDeltaMrtPow2 * VPa + -5.06004592e-06 * airTemp * wind * airTempDeltaMrtPow2 * VPa
               + 1.14325367e-07 * airTempPow2 * wind * airTempDeltaMrtPow2 * VPa
               + 2.53016723e-06 * windPow2 * airTempDeltaMrtPow2 * VPa + -1.72857035e-08 * airTemp * windPow2 * airTempDeltaMrtPow2 * VPa
               + -3.95079398e-08 * windPow3 * airTempDeltaMrtPow2 * VPa
               + -3.59413173e-07 * airTempDeltaMrtPow3 * VPa + 7.04388046e-07 * airTemp * airTempDeltaMrtPow3 * VPa
               + -1.89309167e-08 * airTempPow2 * airTempDeltaMrtPow3 * VPa
               + -4.79768731e-07 * wind * airTempDeltaMrtPow3 * VPa + 7.96079978e-09 * airTemp * wind * airTempDeltaMrtPow3 * VPa
               + 1.62897058e-09 * windPow2 * airTempDeltaMrtPow3 * VPa
               + 3.94367674e-08 * airTempDeltaMrtPow4 * VPa + -1.18566247e-09 * airTemp * airTempDeltaMrtPow4 * VPa
               + 3.34678041e-10 * wind * airTempDeltaMrtPow4 * VPa
               + -1.15606447e-10 * airTempDeltaMrtPow5 * VPa
               // vapour pressure squared
               + -2.80626406 * vpaPow2 + 0.548712484 * airTemp * vpaPow2 + -0.0039942841 * airTempPow2 * vpaPow2
               + -0.000954009191 * airTempPow3 * vpaPow2 + 1.93090978e-05 * airTempPow4 * vpaPow2
               + -0.308806365 * wind * vpaPow2 + 0.0116952364 * airTemp * wind * vpaPow2
               + 0.000495271903 * airTempPow2 * wind * vpaPow2 + -1.90710882e-05 * airTempPow3 * wind * vpaPow2
               + 0.00210787756 * windPow2 * vpaPow2 + -0.000698445738 * airTemp * windPow2 * vpaPow2
               + 2.30109073e-05 * airTempPow2 * windPow2 * vpaPow2
               + 0.00041785659 * windPow3 * vpaPow2 + -1.27043871e-05 * airTemp * windPow3 * vpaPow2
               + -3.04620472e-06 * windPow4 * vpaPow2
               + 0.0514507424 * airTempDeltaMrt * vpaPow2 + -0.00432510997 * airTemp * airTempDeltaMrt * vpaPow2
               + 8.99281156e-05 * airTempPow2 * airTempDeltaMrt * vpaPow2 + -7.14663943e-07 * airTempPow3 * airTempDeltaMrt * vpaPow2
               + -0.000266016305 * wind * airTempDeltaMrt * vpaPow2 + 0.000263789586 * airTemp * wind * airTempDeltaMrt * vpaPow2
               + -7.01199003e-06 * airTempPow2 * wind * airTempDeltaMrt * vpaPow2
               + -0.000106823306 * windPow2 * airTempDeltaMrt * vpaPow2 + 3.61341136e-06 * airTemp * windPow2 * airTempDeltaMrt * vpaPow2
               + 2.29748967e-07 * windPow3 * airTempDeltaMrt * vpaPow2
               + 0.000304788893 * airTempDeltaMrtPow2 * vpaPow2 + -6.42070836e-05 * airTemp * airTempDeltaMrtPow2 * vpaPow2
               + 1.16257971e-06 * airTempPow2 * airTempDeltaMrtPow2 * vpaPow2
               + 7.68023384e-06 * wind * airTempDeltaMrtPow2 * vpaPow2 + -5.47446896e-07 * airTemp * wind * airTempDeltaMrtPow2 * vpaPow2
               + -3.5993791e-08 * windPow2 * airTempDeltaMrtPow2 * vpaPow2
               + -4.36497725e-06 * airTempDeltaMrtPow3 * vpaPow2 + 1.68737969e-07 * airTemp * airTempDeltaMrtPow3 * vpaPow2
               + 2.67489271e-08 * wind * airTempDeltaMrtPow3 * vpaPow2
               + 3.23926897e-09 * airTempDeltaMrtPow4 * vpaPow2
               // vapour pressure cubed
               + -0.0353874123 * vpaPow3 + -0.22120119 * airTemp * vpaPow3 + 0.0155126038 * airTempPow2 * vpaPow3
               + -0.000263917279 * airTempPow3 * vpaPow3
               + 0.0453433455 * wind * vpaPow3 + -0.00432943862 * airTemp * wind * vpaPow3
               + 0.000145389826 * airTempPow2 * wind * vpaPow3
               + 0.00021750861 * windPow2 * vpaPow3 + -6.66724702e-05 * airTemp * windPow2 * vpaPow3
               + 3.3321714e-05 * windPow3 * vpaPow3
               + -0.00226921615 * airTempDeltaMrt * vpaPow3 + 0.000380261982 * airTemp * airTempDeltaMrt * vpaPow3
               + -5.45314314e-09 * airTempPow2 * airTempDeltaMrt * vpaPow3
               + -0.000796355448 * wind * airTempDeltaMrt * vpaPow3 + 2.53458034e-05 * airTemp * wind * airTempDeltaMrt * vpaPow3
               + -6.31223658e-06 * windPow2 * airTempDeltaMrt * vpaPow3
               + 0.000302122035 * airTempDeltaMrtPow2 * vpaPow3 + -4.77403547e-06 * airTemp * airTempDeltaMrtPow2 * vpaPow3
               + 1.73825715e-06 * wind * airTempDeltaMrtPow2 * vpaPow3
               + -4.09087898e-07 * airTempDeltaMrtPow3 * vpaPow3
               // higher vapour pressure powers
               + 0.614155345 * vpaPow4 + -0.0616755931 * airTemp * vpaPow4 + 0.00133374846 * airTempPow2 * vpaPow4
               + 0.00355375387 * wind * vpaPow4 + -0.000513027851 * airTemp * wind * vpaPow4
               + 0.000102449757 * windPow2 * vpaPow4
               + -0.00148526421 * airTempDeltaMrt * vpaPow4 + -4.11469183e-05 * airTemp * airTempDeltaMrt * vpaPow4
               + -6.80434415e-06 * wind * airTempDeltaMrt * vpaPow4
               + -9.77675906e-06 * airTempDeltaMrtPow2 * vpaPow4
               + 0.0882773108 * vpaPow5 + -0.00301859306 * airTemp * vpaPow5 + 0.00104452989 * wind * vpaPow5
               + 0.000247090539 * airTempDeltaMrt * vpaPow5
               + 0.00148348065 * vpaPow6;
    }

    /// <summary>
    /// Thermal-stress category of a UTCI value, per the standard UTCI scale.
    /// </summary>
    public static int ThermalStressCategory(double utci)
    {
        // The thresholds are tested from coldest upward, and each band includes its lower bound
        // and excludes its upper one. For example, -40.0 gives -4, 25.9 gives 0, 26.0 gives 1 and
        // 46.0 gives 4.
        if (utci < -40.0) return -5;
        if (utci < -27.0) return -4;
        if (utci < -13.0) return -3;
        if (utci < 0.0)   return -2;
        if (utci < 9.0)   return -1;
        if (utci < 26.0)  return 0;
        if (utci < 32.0)  return 1;
        if (utci < 38.0)  return 2;
        if (utci < 46.0)  return 3;
        // Values at or above 46 end up here. So does NaN, because every comparison with NaN is
        // false. CategoryName's default arm names this category.
        return 4;
    }

    /// <summary>Display name for a <see cref="ThermalStressCategory"/> value.</summary>
    public static string CategoryName(int category) => category switch
    {
        -5 => "extreme cold stress",
        -4 => "very strong cold stress",
        -3 => "strong cold stress",
        -2 => "moderate cold stress",
        -1 => "slight cold stress",
        0 => "no thermal stress",
        1 => "moderate heat stress",
        2 => "strong heat stress",
        3 => "very strong heat stress",
        _ => "extreme heat stress"
    };
}
