# A plain stand-in for the real tool SelvabexConvert.py: prints the folder it runs in and its arguments, exits 0.
import os
import sys

print("SelvabexConvert.py in %s: %s" % (os.getcwd(), " ".join(sys.argv[1:])))
sys.exit(0)
