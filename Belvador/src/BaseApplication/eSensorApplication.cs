/*
 * Two enums give sensor application kinds and sensor battery kinds explicit integer codes. Because
 * every member has a set value, the numbers, not the declaration order, are what casts and
 * comparisons see.
 */
namespace BaseApplication
{
    /// <summary>
    /// Codes run from 1 to 139 with gaps, such as 7 and 8. Casting an absent number like 7 to this
    /// type still succeeds in C#, so only Enum.IsDefined rejects it. default(eSensorApplication) is
    /// 0, which names no member.
    /// </summary>
    public enum eSensorApplication
    {
        /// <summary>
        /// A new member must not change any existing number, since an integer cast to this type
        /// maps to a member only by its value.
        /// </summary>
        DC_Voltage_1V = 1,
        Temperature = 2,
        Dry_Contact = 3,
        Water_Detection = 4,
        Activity_Detection = 5,
        Magnetic_Presence = 6,
        Open_Closed = 9,
        Button = 11,
        Control_2_Output = 12,
        Local_Alert = 13,
        ID = 14,
        Accelerometer_Snapshot = 15,
        Accelerometer_Impact_Detection = 16,
        Activity_Number = 19,
        Accelerometer_Motion_Over_Time = 20,
        Lux = 21,
        Current_20mA = 22,
        Infared_Motion = 23,
        Flex = 24,
        Liquid_Tape_8 = 26,
        Light_Detection = 27,
        Compass = 28,
        Humidity_Grains_Per_Pound = 30,
        AC_Voltage_500 = 32,
        Vehicle_Detection = 33,
        CO_Gas = 34,
        High_Temperature = 35,
        Liquid_Tape_24 = 36,
        Activity_Timer = 42,
        Humidity = 43,
        Range_Extender = 45,
        Low_Temperature = 46,
        Pulse_Counter_4_Input = 47,
        Pulse_Counter_1_Input = 48,
        SevenSwitchStateBase = 49,
        Seat_Occupancy = 51,
        Air_Flow_Detection = 52,
        Gas_H2S = 56,
        DC_Voltage_50V = 59,
        AC_Voltage_Detection = 64,
        Water_Temperature = 65,
        Asset = 66,
        Ultrasonic_Ranger = 67,
        Pulse_Counter_2_Input = 69,
        Resistance = 70,
        DC_Voltage_Detection = 71,
        DC_Voltage_5V = 72,
        Filtered_Pulse_Counter_1_Input = 73,
        DC_Voltage_10V = 74,
        Tilt = 75,
        Basic_Control = 76,
        Water_Area = 78,
        Preassure_50PSI = 79,
        Preassure_300PSI = 82,
        Preassure_NPSI = 83,
        Duct_Temperature = 84,
        Thermocouple = 86,
        Filtered_Pulse_Counter = 90,
        Quad_Temperature = 92,
        Current_Zero_To_Twenty_Amp = 93,
        Current_Zero_To_OneFifty_Amp = 94,
        VibrationMeter = 95,
        Thermostat = 97,
        Alta_PIR = 101,
        Air_Quality = 102,
        Differential_Pressure = 103,
        Ultrasonic_Ranger_Industrial = 105,
        CO2_Meter = 106,
        Light_Sensor = 107,
        Three_Phase_Current_Meter = 109,
        Advanced_Vibration = 111,
        DC_Voltage_200V = 113,
        Air_Speed = 114,
        CO_MeterBase = 116,
        Car_Detect = 119,
        Current_Zero_To_500_Amp = 120,
        Voltage_Meter_500 = 122,
        Voltage_Detect_200_VDC = 123,
        Propane = 124,
        Geforce_MaxAvg = 126,
        Handheld_Food_Probe = 128,
        Three_Phase_500_Amp_Meter = 129,
        Tilt_Detection = 130,
        Soil_Moisture = 135,
        Digital_Temperature = 136,
        Three_Phase_20_Amp_Meter = 137,
        PIR_Humidity = 138,
        LightSensor_PPFD = 139
    }
    /// <summary>
    /// Line is declared first with 3 while CR2032 is 1, so Enum.GetValues yields these members
    /// sorted by value rather than in this order. 0 names no member here either.
    /// </summary>
    public enum eSensorBattery
    {
        Line = 3,
        CR2032 = 1,
        AAx2 = 2,
        /// <summary>
        /// After AAx2 = 2 the codes jump to 6 and 7, leaving 4, 5, 8 and 10 to 13 without a member.
        /// </summary>
        AAx1 = 6,
        AAx1r = 7,
        CR123 = 9,
        G2_CR2032 = 14,
        G2_AAx2 = 15,
        G2_AAx1 = 16
    } 
}
