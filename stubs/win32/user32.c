/*
 * Stand-in for the Windows library user32.dll on Linux (Mono).
 * It gives the window menu calls that AlteNix/SystemMenu P/Invokes: GetSystemMenu hands out one
 * menu per window, kept in memory, and AppendMenu adds items (id, flags, text) to it. Mono's X11
 * Windows Forms draws no system menu, so nothing shows them; the commands still run when a
 * WM_SYSCOMMAND reaches SystemMenu.HandleMessage. Built into libuser32.so beside AlteNix.exe and
 * mapped by <dllmap> in its .config.
 */
#include <stdlib.h>
#include <string.h>

#define MF_SEPARATOR 0x0800

typedef struct {
	int flags;
	int id;
	char *text;
} MenuItem;

/* A window's system menu: the window it belongs to and its items in order. */
typedef struct Menu {
	void *window;
	MenuItem *items;
	int count;
	struct Menu *next;
} Menu;

static Menu *menus;

static Menu *find_menu(void *handle)
{
	Menu *menu;

	for (menu = menus; menu != NULL; menu = menu->next)
		if (menu == handle)
			return menu;
	return NULL;
}

static void clear_items(Menu *menu)
{
	int i;

	for (i = 0; i < menu->count; i++)
		free(menu->items[i].text);
	free(menu->items);
	menu->items = NULL;
	menu->count = 0;
}

/* With revert false returns the window's own menu (made on first use); with revert true drops its
 * added items and returns NULL, as Windows does. */
void *GetSystemMenu(void *window, int revert)
{
	Menu *menu;

	for (menu = menus; menu != NULL; menu = menu->next)
		if (menu->window == window)
			break;
	if (revert) {
		if (menu != NULL)
			clear_items(menu);
		return NULL;
	}
	if (menu == NULL) {
		menu = calloc(1, sizeof(Menu));
		menu->window = window;
		menu->next = menus;
		menus = menu;
	}
	return menu;
}

int AppendMenu(void *handle, int flags, int id, const char *text)
{
	Menu *menu = find_menu(handle);
	MenuItem *item;

	if (menu == NULL)
		return 0;
	menu->items = realloc(menu->items, sizeof(MenuItem) * (size_t) (menu->count + 1));
	item = &menu->items[menu->count++];
	item->flags = flags;
	item->id = id;
	item->text = (flags & MF_SEPARATOR) || text == NULL ? NULL : strdup(text);
	return 1;
}
