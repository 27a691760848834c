// Porter site scripts.
