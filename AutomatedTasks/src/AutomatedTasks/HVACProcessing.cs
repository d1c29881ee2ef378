/*
 * Declares two unrelated classes that share the name HVACProcessing. The one in AutomatedTasks
 * holds a message cache keyed by long and a private wet-bulb formula; the one in
 * AutomatedTasks.Data nests a database method that looks up an expected AC supply temperature
 * delta and runs its query on construction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using EllaTix;
using Belvador;
using AutomatedTasks.Data;

namespace AutomatedTasks
{
    public class HVACProcessing
    {
        private Dictionary<long, List<DataMessage>> sensorMessageCache;

        private double WetBulbCalculation(double DryBulb, double RelativeHumidity)
        {
            // Closed-form wet-bulb estimate from dry-bulb and relative humidity, rounded to two
            // decimals before ToFahrenheit converts it.
            double rel = Math.Round(DryBulb * Math.Atan(0.151977 * Math.Pow((RelativeHumidity + 8.313659), 0.5)) + Math.Atan(DryBulb + RelativeHumidity) - Math.Atan(RelativeHumidity - 1.676331) + .00391838 * Math.Pow(RelativeHumidity, 1.5) * Math.Atan(0.023101 * RelativeHumidity) - 4.686035, 2);
            return rel.ToFahrenheit();
        }
    }

    namespace Data
    {
        class HVACProcessing
        {
            public HVACProcessing()
            {
            }

            [DBMethod("HVAC_LookupACSupplyTempDelta")]
            [DBMethodBody(DBMS.SqlServer, @"DECLARE @Delta float

										SELECT @Delta = ExpectedDelta 
										FROM zLookupACSupplyTempDelta 
										WHERE DryBulb = @DryBulb AND WetBulb = @WetBulb

										SELECT @Delta")]
            internal class LookupACSupplyTempDelta : BaseDBMethod
            {
                [DBMethodParam("DryBulb", typeof(int))]
                public int DryBulb { get; private set; }

                [DBMethodParam("WetBulb", typeof(int))]
                public int WetBulb { get; private set; }

                public double Result { get; private set; }

                public LookupACSupplyTempDelta(double DryBulb, double WetBulb)
                {
                    // The lookup matches DryBulb and WetBulb exactly, so both are converted to int
                    // before the constructor runs the query; with no matching row @Delta stays
                    // NULL.
                    this.DryBulb = DryBulb.ToInt();
                    this.WetBulb = WetBulb.ToInt();

                    Result = ToScalarValue<double>();
                }
            }
        }

    }


}
