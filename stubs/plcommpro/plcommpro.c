/* Stand-in for the Intelbras controller library "plcommpro" (to be written). */
