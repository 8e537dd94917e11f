#!/bin/bash
# Stand-in for the server's platform command line (run by sshd as a forced command): prompt admin:, a few show commands.
nic=$(for n in /sys/class/net/*; do a=$(cat "$n/address" 2>/dev/null); [ -n "$a" ] && [ "$a" != 00:00:00:00:00:00 ] && echo "$(basename "$n") $a" && break; done)
[ -e /sys/class/net/eth0/address ] && nic="eth0 $(cat /sys/class/net/eth0/address)"
mac=${nic#* }
while printf 'admin:' && IFS= read -r line; do
  read -r line <<< "${line//$'\r'/}"
  case "$line" in
    "") ;;
    "show status")
      echo
      echo "Host Name    : $(hostname)"
      echo "Date         : $(date)"
      echo "Uptime:"
      uptime
      echo
      echo "Memory Total : $(awk '/MemTotal/ {print $2 " " $3}' /proc/meminfo)"
      echo "License MAC : $(echo "$mac" | tr -d ':')"
      echo ;;
    "show network eth0 detail")
      echo
      echo "Ethernet 0 (${nic%% *})"
      echo "MAC Address  : $mac"
      echo ;;
    exit|quit) exit 0 ;;
    *) echo; echo "Executed command unsuccessfully"; echo "No valid command entered"; echo ;;
  esac
done
