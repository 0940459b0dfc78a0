plate-note.txt:
