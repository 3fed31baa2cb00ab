// Placeholder of the web visualization script (the product's webvisu.js is not in the source).
