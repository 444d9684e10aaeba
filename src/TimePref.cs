/*
 * Holds time-control settings and copies them into a MatchInfo, the same for both sides; only the
 * active added-time amount is copied and the other is set to zero.
 */
namespace Shogidokoro
{
    public class TimePref
    {
        public int AvailableTime
        {
            get;
            set;
        }
        public int ByoyomiTime
        {
            get;
            set;
        }
        public int IncrementTime
        {
            get;
            set;
        }
        public AddTimeType AddTimeType
        {
            get;
            set;
        }
        public bool IsByoyomi
        {
            // Reports true for None as well as Byoyomi; the setter can only choose Byoyomi or
            // Increment, never None.
            get { return AddTimeType != AddTimeType.Increment; }
            set { AddTimeType = value ? AddTimeType.Byoyomi : AddTimeType.Increment; }
        }

        public TimePref()
        {
            AvailableTime = 0;
            ByoyomiTime = 1;
            IncrementTime = 1;
            AddTimeType = AddTimeType.None;
        }

        public void SetToMatchInfo(MatchInfo matchInfo)
        {
            matchInfo.SenteAvailableTime = AvailableTime;
            matchInfo.GoteAvailableTime = AvailableTime;
            // Example: Byoyomi with ByoyomiTime 30 and IncrementTime 5 gives byoyomi 30 and
            // increment 0 for both sides.
            matchInfo.SenteByoyomiTime = (AddTimeType == AddTimeType.Byoyomi ? ByoyomiTime : 0);
            matchInfo.GoteByoyomiTime = matchInfo.SenteByoyomiTime;
            matchInfo.SenteIncrementTime = (AddTimeType == AddTimeType.Increment ? IncrementTime : 0);
            matchInfo.GoteIncrementTime = matchInfo.SenteIncrementTime;
            matchInfo.AddTimeType = AddTimeType;
        }
    }
}
