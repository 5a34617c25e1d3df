#!/usr/bin/env python3
"""Makes or changes a SQLite company file with scripts from tests/Huxley.DataUpgrader.Tests/Data/.

usage: python3 tests/company-file.py <company file> <script.sql>...
"""
import os, sqlite3, sys

data = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'Huxley.DataUpgrader.Tests', 'Data')
with sqlite3.connect(sys.argv[1]) as connection:
    for script in sys.argv[2:]:
        with open(script if os.path.exists(script) else os.path.join(data, script)) as f:
            connection.executescript(f.read())
