/* Stand-in for NativeServices, the main program that LiveUpdate starts and ends by name:
   a native program that stays running until it is ended. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
