/*
 * Enum helpers: a display-text lookup, and a two-way mapping between the three SampleRates members
 * and their rates in hertz.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using ControlSuiteDomain.Entities;

namespace ControlSuiteDomain.Enums
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Uses the member's Description attribute, or else its name; a value that is not a single
        /// named member finds no field and falls back to ToString.
        /// </summary>
        public static string GetDescription(this Enum value) =>
            value
                .GetType()
                .GetField(value.ToString())
                ?.GetCustomAttribute<DescriptionAttribute>()
                ?.Description ?? value.ToString();

        /// <summary>
        /// Any other member throws a plain Exception, and so does any other uint below.
        /// </summary>
        public static int ToInt(this SampleRates value) =>
            value switch
            {
                SampleRates.Rate125KSps => 125_000,
                SampleRates.Rate250KSps => 250_000,
                SampleRates.Rate500KSps => 500_000,
                _ => throw new Exception("Unsupported sample rate"),
            };


        public static SampleRates UintToSampleRate(this uint value) =>
            value switch
            {
                125_000 => SampleRates.Rate125KSps,
                250_000 => SampleRates.Rate250KSps,
                500_000 => SampleRates.Rate500KSps,
                _ => throw new Exception("Unsupported sample rate"),
            };
    }
}
