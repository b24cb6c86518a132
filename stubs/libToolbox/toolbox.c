/* Stand-in for the native libToolbox: save writes info to a file, read finds keyword=value in one. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* the number of bytes written, or -1 */
int save(const char *path, const char *info){
	FILE *f = fopen(path, "w");
	if(!f){
		return -1;
	}
	size_t n = fwrite(info, 1, strlen(info), f);
	return fclose(f) == 0 && n == strlen(info) ? (int)n : -1;
}

/* the value of keyword, allocated with malloc, or NULL where the file or the keyword is missing */
char *read(const char *path, const char *keyword){
	FILE *f = fopen(path, "r");
	char line[4096];
	char *value = NULL;
	size_t k = strlen(keyword);
	if(!f){
		return NULL;
	}
	while(!value && fgets(line, sizeof line, f)){
		if(strncmp(line, keyword, k) == 0 && line[k] == '='){
			line[strcspn(line, "\r\n")] = 0;
			value = strdup(line + k + 1);
		}
	}
	fclose(f);
	return value;
}
