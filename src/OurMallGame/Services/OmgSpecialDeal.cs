using System;
using System.Collections.Generic;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// One special deal of the catalogue with the player's record of it (seen, bought, stop time)
    /// and its contents.
    /// </summary>
    public class OmgSpecialDeal
    {
        public OmgSpecialDeal(UserDataService userDataService, SpecialDeal specialDeal, IList<SpecialDealContent> contents)
        {
            SpecialDealInfo = specialDeal;
            Contents = contents ?? new List<SpecialDealContent>();
            // The player's record is created on first look-up, so every deal has one.
            UserSpecialDeal = userDataService.GetUserSpecialDeal(specialDeal.SpecialDealId);
        }

        public SpecialDeal SpecialDealInfo { get; private set; }
        public UserSpecialDeal UserSpecialDeal { get; private set; }
        public IList<SpecialDealContent> Contents { get; private set; }

        public int SpecialDealId
        {
            get { return SpecialDealInfo.SpecialDealId; }
        }

        public int TriggerQuestId
        {
            get { return SpecialDealInfo.TriggerQuestId; }
        }

        /// <summary>
        /// The chance, 0 to 1, that an eligible deal is offered at a session start.
        /// </summary>
        public float InsertChance
        {
            get { return SpecialDealInfo.InsertChance; }
        }

        /// <summary>
        /// How many times the deal may be shown (0 for no limit).
        /// </summary>
        public int VariableN
        {
            get { return SpecialDealInfo.VariableN; }
        }

        /// <summary>
        /// How long the deal stays up once shown.
        /// </summary>
        public int TotalCountdownSeconds
        {
            get { return SpecialDealInfo.TotalCountdownSeconds; }
        }

        public bool IsSeasonalDeal
        {
            get { return SpecialDealInfo.DealType == "seasonal_deal"; }
        }

        /// <summary>
        /// The season's window in UTC; DateTime.MinValue when the deal has none.
        /// </summary>
        public DateTime SeasonalStartTime
        {
            get { return AsUtc(SpecialDealInfo.SeasonalStartTime); }
        }

        public DateTime SeasonalEndTime
        {
            get { return AsUtc(SpecialDealInfo.SeasonalEndTime); }
        }

        private static DateTime AsUtc(DateTime time)
        {
            return time == DateTime.MinValue ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }
    }
}
