/* Stand-in for the native ConsoleIO plug-in: runs a console program with pipes to its input and from
 * its output, a line at a time. Init is the plug-in's licence check, and this stand-in refuses it. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <spawn.h>
#include <string.h>
#include <unistd.h>

extern char **environ;
static int input = -1, output = -1;
static char pending[65536], line[65536];
static size_t length;

int Init(int key)
{
	(void)key;
	return 0;
}

/* Starts the program at path, backslashes read as slashes; a program started before loses its input. */
void Open(const char *path)
{
	char file[4096];
	int in[2], out[2];
	size_t i;
	for (i = 0; path[i] && i < sizeof file - 1; i++)
		file[i] = path[i] == '\\' ? '/' : path[i];
	file[i] = 0;
	if (pipe2(in, O_CLOEXEC) || pipe2(out, O_CLOEXEC))
		return;
	posix_spawn_file_actions_t actions;
	posix_spawn_file_actions_init(&actions);
	posix_spawn_file_actions_adddup2(&actions, in[0], 0);
	posix_spawn_file_actions_adddup2(&actions, out[1], 1);
	pid_t pid;
	char *argv[] = { file, 0 };
	posix_spawn(&pid, file, &actions, 0, argv, environ);
	posix_spawn_file_actions_destroy(&actions);
	close(in[0]);
	close(out[1]);
	if (input >= 0)
		close(input);
	if (output >= 0)
		close(output);
	input = in[1];
	output = out[0];
	fcntl(output, F_SETFL, O_NONBLOCK);
	length = 0;
}

void LineInput(const char *value)
{
	if (input < 0)
		return;
	write(input, value, strlen(value));
	write(input, "\n", 1);
}

/* The program's next whole output line without its newline, or "" when none has come yet. */
const char *LineOutput(void)
{
	if (output >= 0 && length < sizeof pending)
	{
		ssize_t n = read(output, pending + length, sizeof pending - length);
		if (n > 0)
			length += n;
	}
	char *end = memchr(pending, '\n', length);
	if (!end)
		return "";
	size_t n = end - pending;
	memcpy(line, pending, n);
	line[n] = 0;
	if (n && line[n - 1] == '\r')
		line[n - 1] = 0;
	length -= n + 1;
	memmove(pending, end + 1, length);
	return line;
}
