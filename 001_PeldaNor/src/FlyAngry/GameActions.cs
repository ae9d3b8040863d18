/*
 * Data-only action classes for localization, team selection, toy bonuses and flier unlocks; they
 * hold payloads and no logic, and share the IFluxAction type that ABDispatcher.Dispatch receives
 * elsewhere in this code.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class InitializeLocalization : IFluxAction
    {
        public LocalizationData LocalizationData;
    }

    public class TeamSelectionUpdate : IFluxAction
    {
        public List<FlyAngry.FlierType> FlierList;
    }


    public class ToyBonusUsed : IFluxAction
    {
        public ToyBonusType BonusType;
    }

    public class ToyDetected : IFluxAction
    {
        public ToyBonusType BonusType;
    }

    public class UnlockFlierQR : IFluxAction
    {
        public QRUnlockFlierInfo FlierInfo;
    }

    public class UnlockFlierStar : IFluxAction
    {
        public StarUnlockFlierInfo FlierInfo;
    }

    public class ToyOnBoardingShown : IFluxAction
    {
        public StarUnlockFlierInfo FlierInfo;
    }
}
