# Starts the stand-ins that mbReader needs on this machine; sourced by test.sh and start.sh.
# stubs_start DIR: a display (Xvfb, where there is none), the WMI stand-in (MONO_PATH), backslash paths
# (MONO_IOMAP), and the COM port: a socat pty pair whose end DIR/COM1 is the program's port and whose
# other end the device stand-in serves from stubs/device/registers.txt, with the modem-line library
# preloaded so that Mono's SerialPort opens a pty. stubs_stop ends what it started, by process id.
STUBS=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
STUB_PIDS=()
export MONO_IOMAP=all MONO_PATH=$STUBS/System.Management/bin/Debug/net48

stubs_start() {
	mkdir -p "$STUBS/tty/bin"
	gcc -shared -fPIC -o "$STUBS/tty/bin/libmodemlines.so" "$STUBS/tty/modemlines.c" -ldl
	export LD_PRELOAD=$STUBS/tty/bin/libmodemlines.so
	if [ -z "$DISPLAY" ]; then
		Xvfb :77 -nolisten tcp & STUB_PIDS+=($!)
		export DISPLAY=:77
	fi
	socat pty,link="$1/COM1",raw,echo=0 pty,link="$1/device",raw,echo=0 & STUB_PIDS+=($!)
	for i in $(seq 50); do [ -e "$1/device" ] && break; sleep 0.1; done
	mono "$STUBS/device/bin/Debug/net48/mbDevice.exe" "$1/device" "$STUBS/device/registers.txt" & STUB_PIDS+=($!)
	sleep 1
}

stubs_stop() {
	kill "${STUB_PIDS[@]}" 2>/dev/null
	wait 2>/dev/null
}
