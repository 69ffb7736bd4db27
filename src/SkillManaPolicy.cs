/*
 * Returns the mana left after a skill's animation. Type 2 always yields 1, type 1 charges cost
 * percent of maximum (10 of 500 is 50), any other type charges a flat cost, and the result never
 * drops below zero.
 */
using System;
using OPS.Obfuscator.Attribute;

public static class SkillManaPolicy
{
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static double AfterAnimation(double current, double maximum, int manaType, int cost)
    {
        if (manaType == 2) return 1.0;
        double amount = manaType == 1 ? cost * maximum / 100.0 : cost;
        return Math.Max(0.0, current - amount);
    }
}
