x/rim-note.txt:
