// Stand-in library: see README, section "Stand-ins".
