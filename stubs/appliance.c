/*
 * A stand-in for the storage appliance's discovery service (the answer to GalveBex.LanranixScan),
 * written for this project. It binds the discovery port (UDP 11575) on each address the machine
 * input's server lines answer at, and answers every discovery request (magic "IPSTOR DISCOVER",
 * type MSG_TYPE_GET) there with one MSG_TYPE_GET_R packet per server answering at that address,
 * carrying the server's host name and that address, sent back to the sender's address and port
 * from a second socket on that address (an ephemeral port: the program's socket holds the discovery
 * port with SO_REUSEPORT, set by Mono, and a reply from that port to that port is lost in the gVisor sandbox).
 * Start: appliance [seconds]; it ends by itself after seconds (default 300) or when killed.
 */
#include "machine.h"
#include <arpa/inet.h>
#include <poll.h>
#include <unistd.h>

#define PORT 11575
#define PACKET_SIZE 175
#define MAGIC "IPSTOR DISCOVER"
#define MSG_TYPE_GET 0x31
#define MSG_TYPE_GET_R 0x32
#define HOSTNAME_START 57 /* offsets of LanranixDiscoverPacket.toByteArray */
#define IPADDR_START 95
#define MAX_SERVERS 16

static char names[MAX_SERVERS][MACHINE_FIELD_LEN], addrs[MAX_SERVERS][MACHINE_FIELD_LEN];
static int count;

static void on_server(char f[][MACHINE_FIELD_LEN], int n, void *ctx)
{
    if (n < 3 || count == MAX_SERVERS) return;
    snprintf(names[count], MACHINE_FIELD_LEN, "%s", f[0]);
    snprintf(addrs[count], MACHINE_FIELD_LEN, "%s", f[2]);
    count++;
}

int main(int argc, char **argv)
{
    struct pollfd fds[MAX_SERVERS];
    int bound[MAX_SERVERS], reply[MAX_SERVERS], nfds = 0, i, j, one = 1;
    machine_lines("server", 3, on_server, NULL);
    for (i = 0; i < count; i++) {
        struct sockaddr_in sa = { .sin_family = AF_INET, .sin_port = htons(PORT) };
        for (j = 0; j < i && strcmp(addrs[j], addrs[i]); j++);
        if (j < i || inet_pton(AF_INET, addrs[i], &sa.sin_addr) != 1) continue;
        fds[nfds].fd = socket(AF_INET, SOCK_DGRAM, 0);
        fds[nfds].events = POLLIN;
        setsockopt(fds[nfds].fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        if (bind(fds[nfds].fd, (struct sockaddr *)&sa, sizeof sa) != 0) { perror(addrs[i]); return 1; }
        sa.sin_port = 0;
        reply[nfds] = socket(AF_INET, SOCK_DGRAM, 0);
        if (bind(reply[nfds], (struct sockaddr *)&sa, sizeof sa) != 0) { perror(addrs[i]); return 1; }
        bound[nfds++] = i;
    }
    if (nfds == 0) { fprintf(stderr, "appliance: no server line in the machine input\n"); return 1; }
    alarm(argc > 1 ? atoi(argv[1]) : 300);
    for (;;) {
        if (poll(fds, nfds, -1) < 0) return 1;
        for (i = 0; i < nfds; i++) {
            unsigned char in[1024], out[PACKET_SIZE];
            struct sockaddr_in from;
            socklen_t len = sizeof from;
            if (!(fds[i].revents & POLLIN)) continue;
            if (recvfrom(fds[i].fd, in, sizeof in, 0, (struct sockaddr *)&from, &len) < 17
                || memcmp(in, MAGIC, sizeof MAGIC) != 0 || in[16] != MSG_TYPE_GET) continue;
            for (j = 0; j < count; j++) {
                if (strcmp(addrs[j], addrs[bound[i]])) continue;
                memset(out, 0, sizeof out);
                memcpy(out, MAGIC, sizeof MAGIC);
                out[16] = MSG_TYPE_GET_R;
                memcpy(out + HOSTNAME_START, names[j], strnlen(names[j], 20));
                memcpy(out + IPADDR_START, addrs[j], strnlen(addrs[j], 16));
                sendto(reply[i], out, sizeof out, 0, (struct sockaddr *)&from, len);
            }
        }
    }
}
