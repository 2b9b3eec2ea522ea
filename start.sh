#!/bin/sh
# Starts Streamstep: the stand-in for the game's web server (stubs/highscores_server.py), then the game.
# Without a display the game runs under Xvfb; without a sound card, on OpenAL Soft's null device.
cd "$(dirname "$0")"
python3 stubs/highscores_server.py --port 8765 --log "${HIGHSCORES_LOG:-$PWD/highscores.log}" &
server=$!
trap 'kill $server' EXIT
export http_proxy=http://127.0.0.1:8765
[ -e /dev/snd ] || export ALSOFT_DRIVERS=null
if [ -z "$DISPLAY" ]; then
    xvfb-run -a -s "-screen 0 1280x1024x24" dotnet run --project src
else
    dotnet run --project src
fi
