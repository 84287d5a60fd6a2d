/* Stand-in for the Intelbras fingerprint module library "NETLH_E" (to be written). */
