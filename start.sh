#!/usr/bin/env bash
# 构建并运行 upgrade.exe：更新服务器替身在 http://localhost:8080/ 上提供 updates/ 中的更新包。
# 用法：./start.sh [upgrade.exe 的参数]，需要 DISPLAY（例如 xvfb-run -a ./start.sh /u）
cd "$(dirname "$0")"
dotnet build upgrade.slnx -nologo -v q || exit 1
out=src/WindowsApplication1/bin/Debug/net48
cp stubs/UpSelf/bin/Debug/net48/UpSelf.exe "$out"/
mkdir -p updates
mono stubs/UpdateServer/bin/Debug/net48/UpdateServer.exe http://localhost:8080/ updates &
server=$!
for i in $(seq 50); do (echo > /dev/tcp/localhost/8080) 2>/dev/null && break; sleep 0.2; done
(cd "$out" && MONO_IOMAP=all mono upgrade.exe "$@")
echo "退出码：$?"
kill $server
