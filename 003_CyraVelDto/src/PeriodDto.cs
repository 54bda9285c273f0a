/*
 * Holds a start and finish date; the two-argument constructor stores both without checking their
 * order.
 */
using System;

namespace CyraVel.Dto
{
    public class PeriodDto
    {
        public PeriodDto()
        {
        }

        public PeriodDto(DateTime start, DateTime finish)
        {
            Start = start;
            Finish = finish;
        }
        
        public DateTime Start { get; set; }

        public DateTime Finish { get; set; }
    }
}
