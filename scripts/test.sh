#!/bin/bash
# 足りないものをインストールし、ビルドして、データベースとサイトを起動し、すべてのテストを実行する。
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
dotnet build JalveRelBug.slnx
bash scripts/start-site.sh
dotnet test tests/JalveRelBug.Tests
