#!/usr/bin/env bash
# CopyMaster をビルドし、Xvfb 上の mono で利用者と同じように起動して結果を確かめる (root で実行)
set -u
cd "$(dirname "$0")/.."
out=$(mktemp -d) && chmod 755 "$out"
dir=/usr/share/魔法陣
Xvfb :77 -ac >/dev/null 2>&1 & xvfb=$!
trap 'kill $xvfb; rm -rf "$out"' EXIT
export DISPLAY=:77
dotnet build src/CopyMaster -c Release -o "$out" -nologo -v q || exit 1
passed=0 failed=0

# 起動してメッセージボックスのタイトルを title に入れ、OK で閉じる
run() {
    "$@" mono "$out/CopyMaster.exe" & pid=$!
    title=
    for i in $(seq 150); do
        kill -0 $pid 2>/dev/null || break
        for w in $(xdotool search --onlyvisible --name . 2>/dev/null); do
            case $(xdotool getwindowname $w) in 完了|エラー) title=$(xdotool getwindowname $w); xdotool windowfocus --sync $w key Return 2>/dev/null;; esac
        done
        sleep 0.2
    done
    kill $pid 2>/dev/null
    wait $pid
}
check() {
    if eval "$2"; then passed=$((passed + 1)); echo "ok: $1"; else failed=$((failed + 1)); echo "FAIL: $1 (title=$title)"; fi
}

rm -rf $dir; mkdir -p $dir
run; check "共通フォルダがあれば Master.xml を書く" '[ "$title" = 完了 ] && cmp $dir/Master.xml src/CopyMaster/Master.xml'
seq 100 > $dir/Master.xml
run; check "古い Master.xml を置き換える" '[ "$title" = 完了 ] && cmp $dir/Master.xml src/CopyMaster/Master.xml'

rm -rf $dir
run; check "共通フォルダがなければエラー" '[ "$title" = エラー ] && [ ! -e $dir ]'

mkdir -p $dir; echo old > $dir/Master.xml; before=$(ls -lA $dir)
run runuser -u nobody --; check "書き込み権限がなければエラー" '[ "$title" = エラー ] && [ "$(ls -lA $dir)" = "$before" ]'

echo "$passed passed, $failed failed"
[ $failed = 0 ]
