/*
 * Serializable holder of two integer balances, Coin and Diamond, both zero until assigned.
 */
using System;

[System.Serializable]
public class UserProfileDummy
{
    public int Coin;
    public int Diamond;
}
