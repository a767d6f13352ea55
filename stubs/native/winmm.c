/* Stand-in for the Windows Winmm.dll timer-resolution calls: nothing to change here, so both
   succeed (TIMERR_NOERROR). */
#include <stdint.h>

uint32_t timeBeginPeriod(uint32_t period) { (void)period; return 0; }

uint32_t timeEndPeriod(uint32_t period) { (void)period; return 0; }
